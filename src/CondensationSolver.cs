/*
 * Solves for water vapour concentration through a tetrahedral mesh and flags vertices where vapour
 * would condense. SolveInstance reads the mesh, materials, boundary vertices, a concentration
 * interval and per-vertex Celsius temperatures, then checks their sizes and index ranges. It
 * passes the flattened mesh to a SolverHandle through allocMesh3, then calls solvep. The handle's
 * solutions are mapped linearly into the concentration interval and converted to vapour pressure
 * with the ideal gas law. Each pressure is then compared with a saturation pressure from the
 * Clausius-Clapeyron relation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using TRmath;


namespace TRfemGH
{
    public class CondensationSolver : GH_Component
    {

        public CondensationSolver()  : base("TRfem - CondensationSolver", "TRfemCondensationSolver", "Water condensation solver component of TRfem. Solves the steady-state 3D form of the diffusion equation [div(D grad c) = 0] of water vapor diffusion through isotropic but inhomogeneous materials, and computes the local dew points from the Clausius-Clapeyron equation.",
         "TRfem", " Solver")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Vertices", "verts", "The (unique) vertices of your tetrahedral mesh", GH_ParamAccess.list);
            pManager.AddIntegerParameter("TetrahedraIndices", "tets", "A list of integers, each four of which are the vertex indices of a tetrahedron", GH_ParamAccess.list);
            // The defaults, one tetref of 0 and one coefficient of 1.0, let a single material
            // cover the whole mesh.
            pManager.AddIntegerParameter("Tetrefs", "tetrefs", "For each tet, an index into the diffusion coefficient list, specifying its diffusion coefficient", GH_ParamAccess.list, new List<int> { 0});
            pManager.AddNumberParameter("DiffusionCoefficients", "D", "Each material's diffusion coefficient in m^2 / sec , to be indexed by the tet refs", GH_ParamAccess.list, new List<double> { 1.0 });
            pManager.AddIntegerParameter("Hot Vertices", "hots", "List of indices of hot (interior) vertices", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Cold Vertices", "cold", "List of indices of cold (exterior) vertices", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Use strict checks", "strict", "Use extra-strict mesh quality check", GH_ParamAccess.item, false);
            pManager.AddIntervalParameter("Boundary water vapor concentration", "boundaryVaporConc", "Boundary water vapor concentrations in kg/m^3", GH_ParamAccess.item);
            pManager.AddNumberParameter("Temperature", "temps", "The temperatures of the vertices, for example from the Solver component, must be in Celsius!", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("VaporConcentration", "c", "Water vapor concentration per vertex in kg/m^3 from the diffusion law", GH_ParamAccess.list);
            pManager.AddNumberParameter("VaporPressures", "P", "Actual partial water vapor pressures per vertex, from the concentration and ideal gas law", GH_ParamAccess.list);
            pManager.AddNumberParameter("SatVaporPressures", "Psat", "Saturation water vapor pressures per vertex, from the temperatures and the Clausius-Clapeyron eqation", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Condensing", "Cond", "A list of booleans expressing whether the vapor pressure exceeds its saturation, resulting in condensation", GH_ParamAccess.list);
        }



        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Rhino.Geometry.Point3d> vertices = new List<Rhino.Geometry.Point3d>();

            DA.GetDataList(0, vertices);

            List<int> tets = new List<int>();

            DA.GetDataList(1, tets);

            List<int> tetrefs = new List<int>();

            DA.GetDataList(2, tetrefs);

            List<double> diffusions = new List<double>();

            DA.GetDataList(3, diffusions);

            List<int> hot = new List<int>();

            DA.GetDataList(4, hot);

            List<int> cold = new List<int>();

            DA.GetDataList(5, cold);

            bool strict = false;
            DA.GetData(6, ref strict);

            Rhino.Geometry.Interval boundaryVaporConc = new Rhino.Geometry.Interval();

            DA.GetData(7, ref boundaryVaporConc);


            List<double> temps = new List<double>();

            DA.GetDataList(8, temps);


            // Empty or missing inputs end the call silently, so the component stays idle until all
            // are connected.
            if (!vertices.Any()) return;
            if (!tets.Any()) return;
            if (!tetrefs.Any()) return;
            if (!diffusions.Any()) return;
            if (!hot.Any()) return;
            if (!cold.Any()) return;
            if (!boundaryVaporConc.IsValid) return;

            if (vertices.Count > 1000000)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This version of TRfem is limited to a million vertices. Contact belmevik.example for a GPU-accelerated version that allows for more vertices.");
                return;
            }


            // Every tet index must address an existing vertex; an out-of-range index gives a
            // warning rather than an error.
            if (tets.Min() < 0 || tets.Max() >= vertices.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "There is a wrong tet index.");
                return;
            }

            // Each tet has four indices, so for example 24 tet indices need exactly 6 tetrefs.
            if (tetrefs.Count*4 != tets.Count )
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The number of tetrefs must be exactly equal to the number of tet indices divided by four");
                return;
            }

            if (!diffusions.Any()) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error: you did not supply any diffusivity values. Just supply the value 1.0, and set all tetrefs to zero."); return; }

            if (tetrefs.Min() < 0 || tetrefs.Max() >= diffusions.Count) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The tetrefs must be indices into your supplied list of diffusivities."); return; }

            // Any coefficient above 1e-5 m^2/s stops the solve.
            if (diffusions.Max() > 0.00001) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "There is an unrealistically high diffusivity in the diffusivities input parameter. A typical value is 10^(-10) to 10^(-9) m^2/s for timber, for example."); return; }

            if (!hot.Any()) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No hot (interior) vertex indices provided."); return; }

            if (!cold.Any()) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No cold (exterior) vertex indices provided."); return; }

            if (hot.Min() < 0 || hot.Max() >= vertices.Count) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error, invalid hot vertex index"); return; }
            if (cold.Min() < 0 || cold.Max() >= vertices.Count) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error, invalid cold vertex index"); return; }

            // Temperatures are paired with the solution values by position, so exactly one is
            // needed per vertex.
            if (temps.Count != vertices.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error, the supplied list of temperatures should have the same length as the list of vertices."); return;
            }

            // Duplicate hot or cold indices are removed before the lists go to the solver.
            hot = hot.Distinct().ToList();
            cold = cold.Distinct().ToList();


            SolverHandle solvah = new SolverHandle(new List<string> { });

            if (!solvah.dllfound) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Couldn't find poissonvol.dll or one of its dependencies in the installation folder."); return; }
            var licenseStats = solvah.li();
            if (licenseStats.Item1 == 17 || licenseStats.Item1 == 20 || licenseStats.Item1 == 21) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, licenseStats.Item2); solvah.Close(); return; }


            // Vertices are flattened to consecutive x, y, z triples. With strict set, the
            // document's model tolerance is passed; otherwise 1e-11 is used.
            var allocMesh3result = solvah.allocMesh3(vertices.SelectMany(pp=>new double[]{pp.X,pp.Y,pp.Z}).ToArray(), tets.ToArray(), tetrefs.ToArray(), diffusions.ToArray(), hot.ToArray(), cold.ToArray(), strict?GH_Component.DocumentTolerance():0.00000000001);

            // A first item of -1 is shown as an error with the third item's text. So is a second
            // item that differs from the first item of li's result.
            if (allocMesh3result.Item1 == -1 || licenseStats.Item1 != allocMesh3result.Item2) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Some license issue: "+allocMesh3result.Item3); solvah.Close(); return; }

            // Any other nonzero first item is shown as a warning, and the handle is closed.
            if (allocMesh3result.Item1 != 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, allocMesh3result.Item3); solvah.Close(); return; }

            if (solvah.IsInvalid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Solver is invalid but I didn't receive a reponse why. This shouldn't happen: " + allocMesh3result.Item3);
                return;
            }

            // solvep fills solvah.solutions, which is read below with one value per vertex.
            solvah.solvep();

            // Lv and Rv are water's latent heat of vaporisation in J/kg and its gas constant in
            // J/(kg K). T0 converts Celsius to kelvin and is also the reference point where
            // saturation pressure equals P0 in Pa.
            double Lv = 2257000;
            double Rv = 461.5;
            double T0 = 273.15;
            double P0 = 611.657;

            // Each solution value cc is mapped linearly onto the interval: cc = -13.1 gives
            // boundaryVaporConc.T0 and cc = 20 gives T1. Values in between interpolate, and values
            // outside extrapolate.
            var gradConc = solvah.solutions.Select(cc => boundaryVaporConc.T0 + (boundaryVaporConc.T1 - boundaryVaporConc.T0) * (cc+13.1)/ 33.1).ToList();

            // Ideal gas law P = c Rv T, with T in kelvin: c = 0.01 kg/m^3 at 20 °C gives 0.01 *
            // 461.5 * 293.15 ≈ 1353 Pa.
            var gradPressure = gradConc.Zip(temps, (cc, temp) => cc * Rv * (temp + T0)).ToList();


            // At 0 °C the exponent is zero, so Psat equals P0. At 20 °C it is 2257000/461.5 *
            // (1/273.15 - 1/293.15) ≈ 1.22, giving about 2075 Pa.
            var satPressure = temps.Select(temp => P0 * Math.Exp(Lv / Rv * ((1/T0) - (1/(temp+T0)) ))).ToList();
            // A vertex is flagged only where its vapour pressure strictly exceeds saturation. In
            // the examples above, 1353 Pa at 20 °C stays below about 2075 Pa, so that vertex is
            // not condensing.
            List<bool> condensing = gradPressure.Zip(satPressure, (pp,sat)=>pp>sat).ToList();


            DA.SetDataList(0, gradConc);
            DA.SetDataList(1, gradPressure);
            DA.SetDataList(2, satPressure);
            DA.SetDataList(3, condensing);


            // Records the vertex count and this component's type name in Atoms.atoms.
            Atoms.atoms.Add(new Atom(vertices.Count, (this.GetType().Name)));

            solvah.li();


            // The native handle is closed here and on each early return after it was opened.
            solvah.Close();
        }


        protected override System.Drawing.Bitmap Icon => Trinf.GetIcon("condensation");

        public override bool IsBakeCapable
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Grasshopper identifies saved instances of this component by this value, so it must stay
        /// fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("32B919D1-96AF-4B48-8F88-C4D7993B67F8");
    }
}
