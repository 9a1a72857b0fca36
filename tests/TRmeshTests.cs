/*
 * The plug-in assembly is checked for its info and for six components with icons. The two mesh
 * components are checked for their output meshes, placement and colours, and for the errors or
 * warnings that leave them without a mesh.
 */
using System;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;

namespace TRfemGH.Tests
{
    public class TRmeshTests
    {
        [Fact]
        public void PluginLoadsWithSixComponents()
        {
            var plugin = typeof(BoxTet).Assembly;
            var info = (GH_AssemblyInfo)Activator.CreateInstance(plugin.GetTypes().Single(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
            Assert.Equal("TRfem", info.Name);
            Assert.Equal(ghcomponentInfo.version, info.Version);
            // Every component type is instantiated, so each needs a public parameterless
            // constructor; counting distinct GUIDs confirms six of them.
            var components = plugin.GetTypes().Where(t => typeof(GH_Component).IsAssignableFrom(t)).Select(t => (GH_Component)Activator.CreateInstance(t)).ToList();
            Assert.Equal(6, components.Select(c => c.ComponentGuid).Distinct().Count());
            Assert.All(components, c => Assert.NotNull(c.Icon_24x24));
        }

        [Fact]
        public void BoxTRMeshColoursEachVertexOfItsDefaultGrid()
        {
            var mesh = new ConstructStructuredTRmesh().Solve().Out<Mesh>("TRmesh").Single();
            // 720 factors as 8×9×10 and 3024 as 7×8×9×6, six faces for each cell between such a
            // grid's vertices, and every vertex has a colour.
            Assert.Equal(720, mesh.Vertices.Count);
            Assert.Equal(3024, mesh.Faces.Count);
            Assert.Equal(720, mesh.VertexColors.Count);
            // A box turned a quarter round z and moved to x = 5 covers x 3..5, y 0..1, z 0..3.
            var turned = new Box(new Plane(new Point3d(5, 0, 0), Vector3d.YAxis, -Vector3d.XAxis), new Interval(0, 1), new Interval(0, 2), new Interval(0, 3));
            var placed = new ConstructStructuredTRmesh().Solve(("box", turned)).Out<Mesh>("TRmesh").Single().GetBoundingBox(true);
            Assert.True(placed.Min.EpsilonEquals(new Point3d(3, 0, 0), 1e-6) && placed.Max.EpsilonEquals(new Point3d(5, 1, 3), 1e-6));
        }

        [Fact]
        public void BoxTRMeshRejectsFewVerticesAndAnInvalidBox()
        {
            var few = new ConstructStructuredTRmesh().Solve(("nx", 1));
            Assert.Equal("All of nx, ny, nz need to be at least 2.", few.Errors().Single());
            Assert.Empty(few.Out<Mesh>("TRmesh"));
            var invalid = new ConstructStructuredTRmesh().Solve(("box", new Box(Plane.WorldXY, Interval.Unset, new Interval(0, 1), new Interval(0, 1))));
            Assert.Equal("Invalid box", invalid.Errors().Single());
            Assert.Empty(invalid.Out<Mesh>("TRmesh"));
        }

        [Fact]
        public void ConTRMeshKeepsColoursAndTetrefBits()
        {
            var points = new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 1, 0), new Point3d(0, 0, 1), new Point3d(1, 1, 1) };
            var colours = new[] { Color.Red, Color.Green, Color.Blue, Color.White, Color.Black };
            var mesh = new ConstructTRmeshFromLists().Solve(("V", points), ("T", new[] { 0, 1, 2, 3, 1, 2, 3, 4 }), ("C", colours), ("R", new[] { 3, 1000000 })).Out<Mesh>("M").Single();
            Assert.Equal(2, mesh.Faces.Count);
            // Two tets of four indices give two faces, each a quad holding one tet's four vertex
            // indices, as the second face's 1, 2, 3, 4 shows.
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { mesh.Faces[1].A, mesh.Faces[1].B, mesh.Faces[1].C, mesh.Faces[1].D });
            Assert.Equal(colours.Select(c => c.ToArgb()), mesh.VertexColors.Select(c => c.ToArgb()));
            // Each tetref survives as the raw bits of its face normal's x, read back with
            // BitConverter as an int, so 3 and 1000000 come back unchanged.
            Assert.Equal(new[] { 3, 1000000 }, Enumerable.Range(0, 2).Select(i => BitConverter.ToInt32(BitConverter.GetBytes(mesh.FaceNormals[i].X), 0)));
        }

        [Fact]
        public void ConTRMeshWarnsOfAWrongTetIndex()
        {
            // Index 2 points past the two vertices, which draws the warning and leaves no mesh.
            var component = new ConstructTRmeshFromLists().Solve(("V", new[] { Point3d.Origin, new Point3d(1, 0, 0) }), ("T", new[] { 0, 1, 0, 2 }));
            Assert.Equal("There is a wrong tet index.", component.Warnings().Single());
            Assert.Empty(component.Out<Mesh>("M"));
        }
    }
}
