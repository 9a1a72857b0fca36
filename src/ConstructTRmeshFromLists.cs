/*
 * Builds a tetrahedral mesh from a point list and a flat list of vertex indices, four per
 * tetrahedron, each stored as one four-index mesh face. Empty, oversized or out-of-range input
 * stops early. Vertex colors are taken only when there is one per vertex, or else set to a uniform
 * gray. Per-tetrahedron reference integers are kept only when there is one per face, packed bit
 * for bit into the X of a face normal.
 */
using Rhino.Geometry;
using System;
using System.Linq;
using System.Drawing;
using System.Collections.Generic;

using Grasshopper;
using Grasshopper.Kernel;

namespace TRfemGH {
	public class ConstructTRmeshFromLists : GH_Component {
		public ConstructTRmeshFromLists() : base(
			"Construct TRMesh", "ConTRMesh",
			"Construct a TRmesh from vertices, tetrahedra and optional vertex colors.",
			"TRfem", " TRmeshInterop") { }

		protected override void RegisterInputParams(GH_InputParamManager pManager) {
			pManager.AddPointParameter("Vertices", "V", "Vertices of mesh object",
				GH_ParamAccess.list);
			pManager.AddIntegerParameter("TetrahedraIndices", "T",
				"A list of integers, each four of which are the vertex indices " +
				"of a tetrahedron", GH_ParamAccess.list);
			// The empty default lets GetDataList succeed when nothing is connected, so colors and
			// tetrefs are optional.
			pManager.AddColourParameter("TetColors", "C", "Optional vertex colors",
				GH_ParamAccess.list, new List<Color>());
			pManager.AddIntegerParameter("Tetrefs", "R",
				"Optionally, for each tet, an index into tetrahedra-specific data",
				GH_ParamAccess.list, new List<int>());
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
			pManager.AddMeshParameter("TRMesh", "M", "Constructed TRmesh", GH_ParamAccess.item);
		}

		protected override void SolveInstance(IGH_DataAccess DA) {
			var points = new List<Point3d>();
			var tets = new List<int>();
			var colors = new List<Color>();
			var tetrefs = new List<int>();

			if (!DA.GetDataList(0, points)) return;
			if (!DA.GetDataList(1, tets)) return;
			if (!DA.GetDataList(2, colors)) return;
			if (!DA.GetDataList(3, tetrefs)) return;

			// Empty points or indices end the solve silently, with no message.
			if (!points.Any()) return;
			if (!tets.Any()) return;
			if (points.Count > 1000 * 1000) {
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
					"This version of TRmesh is limited to a million vertices. Contact " +
					"vendor.example for a GPU-accelerated version that allows for more vertices.");
				return;
			}
			// The count is divided with integer division, and Range below also uses Count / 4, so
			// 1 to 3 trailing indices are dropped; 10 integers give 2 tetrahedra.
			if (tets.Count / 4 > 1000 * 1000) {
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
					"This version of TRmesh is limited to a million tetrahedra. Contact " +
					"vendor.example for a GPU-accelerated version that allows for more vertices.");
				return;
			}
			// Every index is checked, including any trailing ones that form no tetrahedron.
			if (tets.Min() < 0 || tets.Max() >= points.Count) {
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
					"There is a wrong tet index.");
				return;
			}

			var mesh = new Mesh();
			mesh.Vertices.AddVertices(points);
			mesh.Faces.AddFaces(Enumerable.Range(0, tets.Count / 4).Select(i =>
				new MeshFace(tets[4 * i], tets[4 * i + 1], tets[4 * i + 2], tets[4 * i + 3])
			));

			// Colors must match the vertex count exactly; any other count, including none, gives
			// every vertex gray with alpha 150.
			if (colors.Count == mesh.Vertices.Count) {
				mesh.VertexColors.AppendColors(colors.ToArray());
			} else {
				var defaultColor = Color.FromArgb(150, 150, 150, 150);
				mesh.VertexColors.SetColors(Enumerable.Repeat(defaultColor, mesh.Vertices.Count)
				  .ToArray());
			}

			if (tetrefs.Count == mesh.Faces.Count) {
				for (var i = 0; i < tetrefs.Count; i++) {
					// The integer's bits are reused as a float rather than converted, so a reader
					// must reverse it with BitConverter; tetref 1 becomes a tiny float near
					// 1.4e-45, not 1.0.
					var tetRefFloat = BitConverter.ToSingle(BitConverter.GetBytes(tetrefs[i]), 0);
					// One normal per face, in face order, so normal i holds the reference of
					// tetrahedron i.
					mesh.FaceNormals.AddFaceNormal(tetRefFloat, 0, 0);
				}
			}

			DA.SetData(0, mesh);
		}

		protected override Bitmap Icon => Trinf.GetIcon("simplify", true, -1, -1);

		public override Guid ComponentGuid => new Guid("C6F0436D-31E2-4A58-A3E9-BDB117AEBE6B");
	}
}
