/*
 * Builds a structured tetrahedral mesh of a box as example input for the solver components.
 * SolveInstance checks the grid counts and the boundary mode, then walks the grid once in x, y, z
 * order. At each step it places a vertex in the box's plane and sorts boundary vertices into hot
 * and cold lists. At every vertex whose coordinates are all at least 1, it also splits the grid
 * cell ending there into six tetrahedra. The outputs are set before a SolverHandle is opened,
 * checked and closed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using TRmath;


namespace TRfemGH
{
    public class BoxTet  : GH_Component

    {

        public BoxTet()
         : base("TRfem - Box", "TRfemBox",
                "A box tet mesh example input for the TRfem solver component",
                "TRfem", "  Primitives")
        {
        }



        /// <summary>
        /// The defaults give an 8 by 9 by 10 vertex grid over the unit box, with boundary mode 3.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("nx", "nx", "number of vertices in x direction", GH_ParamAccess.item, 8);
            pManager.AddIntegerParameter("ny", "ny", "number of vertices in y direction", GH_ParamAccess.item, 9);
            pManager.AddIntegerParameter("nz", "nz", "number of vertices in z direction", GH_ParamAccess.item, 10);
            pManager.AddBoxParameter("Box to cover", "box", "the box to cover with tets", GH_ParamAccess.item, new Box(Plane.WorldXY, new Interval(0.0,1.0), new Interval(0,1.0), new Interval(0,1.0)));
            pManager.AddIntegerParameter("Boundary condition direction", "bcDirection", "The direction in which to apply boundary conditions (0=x, 1=y, 2=z, 3=fancy)", GH_ParamAccess.item, 3);
        }

   

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Vertices", "verts", "The (unique) vertices of your tetrahedral mesh", GH_ParamAccess.list);
            pManager.AddIntegerParameter("TetrahedraIndices", "tets", "A list of integers, each four are the vertices of a tetrahedron", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Tetrefs", "tetrefs", "For each tet, an index into the conductivity list, specifying its conductivity", GH_ParamAccess.list);
            pManager.AddNumberParameter("Conductivities", "kappa", "Conductivities in W/(mK), to be indexed by the tet refs", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Hot vertices", "hots", "Example list of indices of hot (interior) vertices", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Cold vertices", "cold", "Example list of indices of cold (exterior) vertices", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int nx = 0, ny = 0, nz = 0, bcDirection = 0;

            DA.GetData(0, ref nx);
            DA.GetData(1, ref ny);
            DA.GetData(2, ref nz);
            DA.GetData(4, ref bcDirection);
            Box box = default(Box);
            DA.GetData(3, ref box);

            // Each axis needs at least two vertices, because the coordinate mapping divides by n -
            // 1 and each cell spans two neighbouring vertices.
            if (nx <= 1 || ny <= 1 || nz <= 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "All of nx, ny, nz need to be at least 2.");
                return;
            }

            if (bcDirection < 0 || bcDirection > 3)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The direction must be at least 0 and at most 3.");
                return;
            }

            Interval xdir = box.X;
            Interval ydir = box.Y;
            Interval zdir = box.Z;
            // An invalid box interval falls back to 0..n on that axis, so with nx = 8 the x range
            // becomes 0 to 8.
            if (!xdir.IsValid) xdir = new Interval(0, nx);
            if (!ydir.IsValid) ydir = new Interval(0, ny);
            if (!zdir.IsValid) zdir = new Interval(0, nz);

            //             v8   v7
            //             v5   v6
            //             v2   v1
            //             v3   v4

            var localindexings = new int[]{3, 6, 7, 8,
                2, 5, 6, 8,
                1, 2, 4, 5,
                2, 4, 5, 8,
                2, 3, 6, 8,
                2, 3, 4, 8};


            // The sizes follow from the grid. With the defaults there are 8*9*10 = 720 vertices
            // and 7*8*9 = 504 cells, each giving six tets of four indices: 3024 tets and 12096
            // indices. Each entry in localindexings is a 1-based corner number, and every four
            // entries form one tet.
            var vertices = new Point3d[nx * ny * nz];
            var tets = new int[24 * (nx - 1) * (ny - 1) * (nz - 1)];
            // tetrefs is never written, so every entry stays 0 and each tet refers to the single
            // conductivity in kappas.
            var tetrefs = new int[6 * (nx -1) * (ny - 1) * (nz - 1)];


            // Maps grid coordinates to vertex numbers. Because z runs innermost, vertex (x, y, z)
            // gets the number x*ny*nz + y*nz + z.
            var indexing = new Dictionary<Tuple<int, int, int>, int>();
            int pind = 0, cellIndex = 0;

            List<int> boundaryValueIndices = new List<int>();
            List<int> hots = new List<int>();
            for (int x = 0; x < nx; x++)
            {
                for (int y = 0; y < ny; y++)
                {
                    for (int z = 0; z < nz; z++)
                    {

                        indexing[new Tuple<int, int, int>(x, y, z)] = pind;

                        // Each index becomes a fraction of its axis, is scaled into the interval
                        // and placed in the box's plane; with nx = 8, x = 7 gives fraction 1 and
                        // lands on xdir.T1. pind is incremented here, so the switch below refers
                        // to this vertex as pind - 1.
                        vertices[pind++] = box.Plane.PointAt((double)x / (nx - 1) * (xdir.T1 - xdir.T0) + xdir.T0, (double)y / (ny - 1) * (ydir.T1 - ydir.T0) + ydir.T0, (double)z / (nz - 1) * (zdir.T1 - zdir.T0) + zdir.T0);

                        // Modes 0 to 2 make the whole low face of one axis hot and the whole high
                        // face cold.
                        switch (bcDirection)
                        {
                            case 0:
                                if (x == 0) hots.Add(pind - 1);
                                if (x == nx - 1) boundaryValueIndices.Add(pind - 1);
                                break;
                            case 1:
                                if (y == 0) hots.Add(pind - 1);
                                if (y == ny - 1) boundaryValueIndices.Add(pind - 1);
                                break;
                            case 2:
                                if (z == 0) hots.Add(pind - 1);
                                if (z == nz - 1) boundaryValueIndices.Add(pind - 1);
                                break;
                            // A vertex on a low face is hot only if it lies in the lower half on
                            // every axis, and one on a high face is cold only if it lies in the
                            // upper half. With nx = 8 the integer midpoint (nx - 1) / 2 is 3, so
                            // hot x runs 0..3 and cold x runs 3..7.
                            case 3:
                                if (x == 0 || y == 0 || z == 0)
                                {
                                    if (x <= (nx - 1) / 2 && y <= (ny - 1) / 2 && z <= (nz - 1) / 2) { hots.Add(pind - 1); }
                                }
                                if (x == nx - 1 || y == ny - 1 || z == nz - 1)
                                {
                                    if (x >= (nx - 1) / 2 && y >= (ny - 1) / 2 && z >= (nz - 1) / 2) { boundaryValueIndices.Add(pind - 1); }
                                }
                                break;
                        }

                        // A cell is completed at its highest corner, so when any coordinate is 0
                        // there is no cell to build. Skipping here also means every lookup below
                        // uses a key already stored, since lower coordinates are visited first.
                        if (x < 1 || y < 1 || z < 1) continue;

                        // corners[k-1] holds diagram corner k. Corners 1 to 4 lie on the z - 1
                        // layer and 5 to 8 on the z layer, each going round from (x-1, y-1).
                        int[] corners = new int[8];
                        corners[0] = indexing[new Tuple<int, int, int>(x - 1, y - 1, z - 1)];
                        corners[1] = indexing[new Tuple<int, int, int>(x, y - 1, z - 1)];
                        corners[2] = indexing[new Tuple<int, int, int>(x, y, z - 1)];
                        corners[3] = indexing[new Tuple<int, int, int>(x - 1, y, z - 1)];
                        corners[4] = indexing[new Tuple<int, int, int>(x - 1, y - 1, z)];
                        corners[5] = indexing[new Tuple<int, int, int>(x, y - 1, z)];
                        corners[6] = indexing[new Tuple<int, int, int>(x, y, z)];
                        corners[7] = indexing[new Tuple<int, int, int>(x - 1, y, z)];

                        // Writes the cell's six tets as 24 consecutive indices, converting the
                        // 1-based corner numbers to 0-based indices into corners.
                        for (int i = 0; i < 24; i++) tets[24 * cellIndex + i] = corners[(localindexings[i] - 1)];
                        // Cells are numbered in the order they are completed, which fixes where
                        // each cell's tets sit in the tets array.
                        cellIndex++;


                    }
                }
            }

            var kappas = new List<double>() {1.0};
            DA.SetDataList(0, vertices);
            DA.SetDataList(1, tets);
            DA.SetDataList(2, tetrefs);
            DA.SetDataList(3, kappas);
            DA.SetDataList(4, hots);
            DA.SetDataList(5, boundaryValueIndices);

            // Records the vertex count and this component's type name in the shared Atoms.atoms
            // list.
            Atoms.atoms.Add(new Atom(vertices.Length, (this.GetType().Name)));



            // All outputs are already set at this point, so a missing library or a blocking status
            // shows an error but leaves the mesh on the outputs.
            SolverHandle solvah = new SolverHandle(new List<string> {});

            if (!solvah.dllfound) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Can't find poissonvol.dll or one of its dependencies!"); return; }
            var licstats = solvah.li();
            // A first item of 17, 20 or 21 matches the states the license component labels expired
            // or unsupported. In that case the second item is shown and the handle closed before
            // returning.
            if (licstats.Item1 == 17 || licstats.Item1 == 20 || licstats.Item1 == 21) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, licstats.Item2); solvah.Close(); return; }

            solvah.Close();
        }

        protected override System.Drawing.Bitmap Icon => Trinf.GetIcon("cuboidIcon");



        /// <summary>
        /// Grasshopper identifies saved instances of this component by this value, so it must stay
        /// fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("0A8B2774-7562-4BE7-A1F6-5870EEBBCCD4");
    }
}
