namespace TRfemGH
{
    using Grasshopper.Kernel;
    using Rhino.Geometry;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A component providing an example I-beam tetrahedral mesh as input for the TRfem solver component.
    /// </summary>
    public partial class IBeam : GH_Component
    {
        #region MESHDATA
        private static readonly string coordinatesBase64;
        private static readonly string tetsBase64;
        #endregion

        public IBeam()
            : base("TRfem - I-beam example", "TRfemIbeam", "A 2nd example tet mesh input for the TRfem solver component", "TRfem", "  Primitives")
        {
        }

        /// <summary>
        /// Register all input params for this component here.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager) { }

        /// <summary>
        /// Register all output params for this component here.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Vertices", "verts", "The (unique) vertices of your tetrahedral mesh", GH_ParamAccess.list);
            pManager.AddIntegerParameter("TetrahedraIndices", "tets", "A list of integers, each four are the vertices of a tetrahedron", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Tetrefs", "tetrefs", "For each tet, an index into the conductivity list, specifying its conductivity", GH_ParamAccess.list);
            pManager.AddNumberParameter("Conductivities", "kappa", "Conductivities in W(mK), to be indexed by the tet refs", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Hot vertices", "hots", "List of indices of hot (interior) vertices", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Cold vertices", "cold", "List of indices of cold (exterior) vertices", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">
        /// The DA object is used to retrieve from inputs and store in outputs.
        /// </param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            byte[] coordBytes = Convert.FromBase64String(coordinatesBase64); //convert 'encoded' (base64) to 'decoded' (binary)
            float[] coordfloats = new float[coordBytes.Length / 4];
            // The decoded bytes hold packed 4-byte floats, three per vertex (x, y, z), in
            // millimetres. Any trailing bytes past a multiple of 4 are dropped by the integer
            // division.
            Buffer.BlockCopy(coordBytes, 0, coordfloats, 0, coordBytes.Length);    //translate byte array to float array

            byte[] tetBytes = Convert.FromBase64String(tetsBase64);
            int[] tetIndices = new int[tetBytes.Length / 4];
            // The decoded bytes hold packed 4-byte ints, four per tetrahedron, numbered from 1.
            Buffer.BlockCopy(tetBytes, 0, tetIndices, 0, tetBytes.Length);

            // Every tet gets ref 0, so all of them index the single conductivity written to output
            // 3.
            int[] tetrefs = new int[tetIndices.Length / 4];


            Point3d[] verts = new Point3d[coordfloats.Length / 3];
            // Every third float starting at index 1 is a y coordinate. Min and Max throw on an
            // empty sequence, so the mesh data must hold at least one vertex.
            IEnumerable<float> justyvals = coordfloats.Where((_, id) => id % 3 == 1);
            float miny = justyvals.Min(), maxy = justyvals.Max();
            List<int> hots = new List<int>();
            List<int> cold = new List<int>();

            //convert the mm representation coords into meter representation
            for (int i = 0; i < coordfloats.Length / 3; i++)
            {
                // The division is done in float before widening to double, so the metre values
                // carry float precision.
                verts[i] = new Point3d(coordfloats[3 * i + 0] / 1000.0f, coordfloats[3 * i + 1] / 1000.0f, coordfloats[3 * i + 2] / 1000.0f);
                // Hot vertices are those whose y lies within one thousandth of the y-span above
                // the minimum. For example, with a y range of 0 to 200 mm the band is y < 0.2 mm.
                // Cold vertices take the same band below the maximum.
                if (coordfloats[3 * i + 1] < miny + (maxy - miny) / 1000.0f) { hots.Add(i); }
                if (coordfloats[3 * i + 1] > maxy - (maxy - miny) / 1000.0f) { cold.Add(i); }
            }

            DA.SetDataList(0, verts);
            // The output indices are zero-based, so a stored index of 1 becomes vertex 0.
            DA.SetDataList(1, tetIndices.Select(i => i - 1)); // do a +(-1) here because in the stored tet indices, we count from 1
            DA.SetDataList(2, tetrefs);
            DA.SetDataList(3, new List<double> { 1.0 });
            DA.SetDataList(4, hots);
            DA.SetDataList(5, cold);

            Atoms.atoms.Add(new Atom(0, GetType().Name));
            //a little check if the library exists, use the SolverHandle for it.
            var sh = new SolverHandle(new List<string>());
            // The outputs are set before this check, so the mesh is still delivered when the
            // library is missing.
            if (!sh.dllfound)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Can't find poissonvol.dll or one of its dependencies!");
            }
            else
            {
                var privateAssemblyLoadingTest = sh.li();
                // Only result codes 17, 20 and 21 raise a warning. That path closes the handle and
                // returns early.
                if (privateAssemblyLoadingTest.Item1 == 17 || privateAssemblyLoadingTest.Item1 == 20 || privateAssemblyLoadingTest.Item1 == 21)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, privateAssemblyLoadingTest.Item2);
                    sh.Close();
                    return;
                }
                sh.Close();
            }
        }

        /// <summary>
        /// Provides an Icon for this component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
            => Trinf.GetIcon("partIcon", true);

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("48995053-FF89-42DC-B32A-AF7C4FD62754"); }
        }
    }
}
