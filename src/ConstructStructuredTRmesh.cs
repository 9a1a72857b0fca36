/*
 * Fills a box with a structured tetrahedral mesh. It places an nx by ny by nz grid of vertices
 * through the box's plane, splits each grid cell into six tetrahedra stored as four-index mesh
 * faces, and colors every vertex by a boundary status picked by the direction input. SolveInstance
 * checks the inputs, fills parallel vertex, color and face arrays in one nested loop, then copies
 * them into a Mesh.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace TRfemGH {
	public class ConstructStructuredTRmesh : GH_Component {
		public ConstructStructuredTRmesh() : base(
			"Box TRMesh",
			"BoxTRMesh",
			"Construct a box TRmesh",
			"TRfem", " TRmeshInterop") {

		}

		protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager) {
			// The defaults give an 8 by 9 by 10 grid over the unit box, that is 7*8*9 = 504 cells
			// and 3024 tetrahedra.
			pManager.AddIntegerParameter("nx", "nx", "number of vertices in x direction", GH_ParamAccess.item, 8);
			pManager.AddIntegerParameter("ny", "ny", "number of vertices in y direction", GH_ParamAccess.item, 9);
			pManager.AddIntegerParameter("nz", "nz", "number of vertices in z direction", GH_ParamAccess.item, 10);
			pManager.AddBoxParameter("Box to cover", "box", "the box to cover with tets", GH_ParamAccess.item, new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(0, 1)));

			pManager.AddIntegerParameter("Boundary condition direction", "bcDirection", "The direction in which to apply boundary conditions (0=x, 1=y, 2=z, 3=fancy)", GH_ParamAccess.item, 3);
		}
		protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) {
			pManager.AddMeshParameter("The TRmesh", "TRmesh", "The TR tet mesh, with mesh faces representing tetrahedra", GH_ParamAccess.item);
		}

		/// <summary>
		/// Status codes 1 to 5 each have a fixed color and any other code falls back to gray. Every
		/// color uses alpha 150, so the mesh draws semi-transparent.
		/// </summary>
		private static Color BoundaryStatusToColor(int bs) {
			int alpha = 150;
			if (bs == 1) return Color.FromArgb(alpha, 39, 168, 247); //(fixed in this direction)
			if (bs == 2) return Color.FromArgb(alpha, 245, 85, 0); //(fixed in another direction)
			if (bs == 3) return Color.FromArgb(alpha, 255, 129, 129);
			if (bs == 4) return Color.FromArgb(alpha, 135, 149, 111);
			if (bs == 5) return Color.FromArgb(alpha, 50, 50, 50); //for debugging: internal vertices of the box
			return Color.FromArgb(alpha, 150, 150, 150);
		}
		protected override void SolveInstance(IGH_DataAccess DA) {
			int nx = 0, ny = 0, nz = 0;
			if (!DA.GetData(0, ref nx)) return;
			if (!DA.GetData(1, ref ny)) return;
			if (!DA.GetData(2, ref nz)) return;
			var box = new Box();
			// Unlike the other reads, a failed read here does not return; the IsValid test below
			// is the guard.
			DA.GetData(3, ref box);
			int direction = 0;
			if (!DA.GetData(4, ref direction)) return;
			// At least two vertices per axis are needed for any cell to exist and to keep the
			// nx-1, ny-1, nz-1 divisors nonzero.
			if (nx <= 1 || ny <= 1 || nz <= 1) {
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "All of nx, ny, nz need to be at least 2.");
				return;
			}
			if (direction < 0 || direction > 3) {
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The direction must be at least 0 and at most 3.");
				return;
			} 
			var xInterval = box.X;
			var yInterval = box.Y;
			var zInterval = box.Z;
			if (!box.IsValid) {
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid box");
				return;
			}

			// Read four at a time, the entries are 1-based positions in locVert for one
			// tetrahedron's corners; the -1 below makes them 0-based.
			int[] vertMap = { 3, 6, 7, 8, 2, 5, 6, 8, 1, 2, 4, 5, 2, 4, 5, 8, 2, 3, 6, 8, 2, 3, 4, 8 }; //this hex list will form 6 quads
			// Grid point (x, y, z) becomes vertex (x*ny + y)*nz + z, because z varies fastest in
			// the loop; TColors stays parallel to TVertices.
			var TVertices = new Point3d[nx * ny * nz];
			var TTets = new MeshFace[6 * (nx - 1) * (ny - 1) * (nz - 1)];
			var TColors = new Color[nx * ny * nz];
			var dict = new Dictionary<Tuple<int, int, int>, int>();

			int vertexIndex = 0;
			int cellIndex = 0;

			for (int x = 0; x < nx; x++) {
				for (int y = 0; y < ny; y++) {
					for (int z = 0; z < nz; z++) {

						int currentVertex = vertexIndex;
						// Every vertex starts at status 5, and only the boundary cases in the
						// switch overwrite it.
						TColors[currentVertex] = BoundaryStatusToColor(5);
						dict[new Tuple<int, int, int>(x, y, z)] = vertexIndex;
						// Maps grid index to box coordinates, which the box's plane places in the
						// world. With nx=8 and box.X = [0,1], x=3 gives 3/7, about 0.43. nx >= 2
						// keeps the divisor nonzero.
						TVertices[vertexIndex++] = box.Plane.PointAt(
						  (double)x / (nx - 1) * (xInterval.T1 - xInterval.T0) + xInterval.T0,
						  (double)y / (ny - 1) * (yInterval.T1 - yInterval.T0) + yInterval.T0,
						  (double)z / (nz - 1) * (zInterval.T1 - zInterval.T0) + zInterval.T0
						  );


						// Directions 0 to 2 give the low face of that axis status 1 and the high
						// face status 3.
						switch (direction) {
							case 0:
								if (x == 0) TColors[currentVertex] = BoundaryStatusToColor(1);
								if (x == nx - 1) TColors[currentVertex] = BoundaryStatusToColor(3);
								break;
							case 1:
								if (y == 0) TColors[currentVertex] = BoundaryStatusToColor(1);
								if (y == ny - 1) TColors[currentVertex] = BoundaryStatusToColor(3);
								break;
							case 2:
								if (z == 0) TColors[currentVertex] = BoundaryStatusToColor(1);
								if (z == nz - 1) TColors[currentVertex] = BoundaryStatusToColor(3);
								break;
							case 3:
								// Direction 3 marks low-side faces only within the lower half of
								// every axis, and high-side faces only within the upper half; with
								// nx = 8, (nx - 1) / 2 is 3 by integer division, so x <= 3
								// qualifies.
								if (x == 0 || y == 0 || z == 0) {
									if (x <= (nx - 1)/2 && y <= (ny - 1) / 2 && z <= (nz - 1) / 2) {
										TColors[currentVertex] = BoundaryStatusToColor(1);
									}
								}
								if (x == nx - 1 || y == ny - 1 || z == nz - 1) {
									if (x >= (nx - 1) / 2 && y >= (ny - 1) / 2 && z >= (nz - 1) / 2) {
										TColors[currentVertex] = BoundaryStatusToColor(3);
									}
								}
								break;
						}
						// A cell is emitted at its highest corner, after the loop has already
						// stored all eight corners in dict, giving exactly (nx-1)(ny-1)(nz-1)
						// cells, the size TTets expects.
						if (x != 0 && y != 0 && z != 0) {
							// Corners 0 to 3 lie at z - 1 in the order (x-1,y-1), (x,y-1), (x,y),
							// (x-1,y), and corners 4 to 7 repeat that order at z.
							int[] locVert = new int[8];
							locVert[0] = dict[new Tuple<int, int, int>(x - 1, y - 1, z - 1)];
							locVert[1] = dict[new Tuple<int, int, int>(x, y - 1, z - 1)];
							locVert[2] = dict[new Tuple<int, int, int>(x, y, z - 1)];
							locVert[3] = dict[new Tuple<int, int, int>(x - 1, y, z - 1)];
							locVert[4] = dict[new Tuple<int, int, int>(x - 1, y - 1, z)];
							locVert[5] = dict[new Tuple<int, int, int>(x, y - 1, z)];
							locVert[6] = dict[new Tuple<int, int, int>(x, y, z)];
							locVert[7] = dict[new Tuple<int, int, int>(x - 1, y, z)];
							for (int j = 0; j < 6; j++) {
								// Cell k fills faces 6k..6k+5.
								TTets[6 * cellIndex + j] = new MeshFace(locVert[vertMap[4 * j + 0] - 1], locVert[vertMap[4 * j + 1] - 1], locVert[vertMap[4 * j + 2] - 1], locVert[vertMap[4 * j + 3] - 1]);
							}
							cellIndex++;
						}

					}
				}
			}
			// Each four-index face stands for a tetrahedron, not a quad, and colors match vertices
			// by index.
			var TRmesh = new Mesh();
			TRmesh.Vertices.Capacity = TVertices.Length;
			TRmesh.VertexColors.Capacity = TVertices.Length;
			TRmesh.Faces.Capacity = TTets.Length / 4;

			TRmesh.Vertices.AddVertices(TVertices);
			TRmesh.VertexColors.AppendColors(TColors);
			TRmesh.Faces.AddFaces(TTets);
			DA.SetData(0, TRmesh);
		}

		protected override Bitmap Icon => Trinf.GetIcon("grid", true, -1, -1);

		public override Guid ComponentGuid => new Guid("2610C8D2-E95B-4572-B1A0-ED0E5D982754");
	}
}
