/*
 * Meshes built by BoxTet and IBeam are checked for their counts, their boundary vertices and the
 * inputs they reject. Each solver step is expected to stop at the licence server's refusal of the
 * free licence: BoxTet shows it as an error, IBeam and CondensationSolver as a warning.
 */
using System;
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace TRfemGH.Tests
{
    public class SolverTests
    {
        private static string Refusal(string kind) => $"The licence server refused this device ({new SolverHandle(new System.Collections.Generic.List<string>()).macaddress()}): {kind} licence expired.";

        [Fact]
        public void BoxDeliversItsMeshAndShowsTheRefusal()
        {
            // Three vertices per side give 27 vertices and 2×2×2 cells; 192 tet indices make 48
            // tets of four, six per cell, each with one tetref.
            var box = new BoxTet().Solve(("nx", 3), ("ny", 3), ("nz", 3), ("bcDirection", 0));
            var verts = box.Out<Point3d>("verts");
            Assert.Equal(27, verts.Count);
            Assert.Equal(192, box.Out<int>("tets").Count);
            Assert.Equal(48, box.Out<int>("tetrefs").Count);
            Assert.Equal(new[] { 1.0 }, box.Out<double>("kappa"));
            // Assert.Equal compares sequences in order, so hots must list the vertices at x = 0 by
            // ascending index, and cold those at x = 1.
            Assert.Equal(Enumerable.Range(0, 27).Where(i => verts[i].X == 0), box.Out<int>("hots"));
            Assert.Equal(Enumerable.Range(0, 27).Where(i => verts[i].X == 1), box.Out<int>("cold"));
            Assert.Equal(Refusal("Free"), box.Errors().Single());
            // A box turned a quarter round z and moved to x = 5 covers x 3..5, y 0..1, z 0..3.
            var turned = new Box(new Plane(new Point3d(5, 0, 0), Vector3d.YAxis, -Vector3d.XAxis), new Interval(0, 1), new Interval(0, 2), new Interval(0, 3));
            // The plane's x axis runs along world y and its y axis along minus x, so local y from
            // 0 to 2 lands on world x from 5 back to 3.
            var placed = new BoundingBox(new BoxTet().Solve(("box", turned)).Out<Point3d>("verts"));
            Assert.True(placed.Min.EpsilonEquals(new Point3d(3, 0, 0), 1e-9) && placed.Max.EpsilonEquals(new Point3d(5, 1, 3), 1e-9));
        }

        [Fact]
        public void BoxPicksOctantPatchesAndRejectsBadInputs()
        {
            var box = new BoxTet().Solve();
            var verts = box.Out<Point3d>("verts");
            var hots = box.Out<int>("hots").Select(i => verts[i]).ToList();
            var cold = box.Out<int>("cold").Select(i => verts[i]).ToList();
            // Low faces within x <= 3/7, y <= 4/8, z <= 4/9; high faces within x >= 3/7, y >= 4/8, z >= 4/9.
            Assert.Equal(4 * 5 * 5 - 3 * 4 * 4, hots.Count);
            // 52 = 4×5×5 − 3×4×4 is a block of vertices near the origin less those off every low
            // face; 0.43 and 0.45 sit just above 3/7 ≈ 0.4286 and 4/9 ≈ 0.444, while y may reach
            // 4/8 exactly.
            Assert.All(hots, p => Assert.True(Math.Min(p.X, Math.Min(p.Y, p.Z)) == 0 && p.X < 0.43 && p.Y <= 0.5 && p.Z < 0.45));
            // In the same way, 5×5×6 − 4×4×5 = 150 − 80 = 70 vertices of a block at the far corner
            // lie on a high face.
            Assert.Equal(5 * 5 * 6 - 4 * 4 * 5, cold.Count);
            Assert.All(cold, p => Assert.True(Math.Max(p.X, Math.Max(p.Y, p.Z)) == 1 && p.X > 0.42 && p.Y >= 0.5 && p.Z > 0.44));
            Assert.Equal("All of nx, ny, nz need to be at least 2.", new BoxTet().Solve(("nx", 1)).Errors().Single());
            Assert.Equal("The direction must be at least 0 and at most 3.", new BoxTet().Solve(("bcDirection", 4)).Errors().Single());
        }

        [Fact]
        public void IBeamDeliversItsMeshAndShowsTheRefusal()
        {
            // With IBeam's defaults there are 64 vertices with y from 0 to 0.2 and 504 indices, so
            // 126 tets, all with tetref 0.
            var beam = new IBeam().Solve();
            var verts = beam.Out<Point3d>("verts");
            var tets = beam.Out<int>("tets");
            Assert.Equal(64, verts.Count);
            Assert.Equal(0, verts.Min(p => p.Y));
            Assert.Equal(0.2, verts.Max(p => p.Y), 6);
            Assert.Equal(504, tets.Count);
            Assert.All(tets, i => Assert.InRange(i, 0, 63));
            for (int t = 0; t < tets.Count; t += 4)
            {
                Vector3d a = verts[tets[t + 1]] - verts[tets[t]], b = verts[tets[t + 2]] - verts[tets[t]], c = verts[tets[t + 3]] - verts[tets[t]];
                // The scalar triple product is six times a tet's signed volume; it must not round
                // to zero at 12 decimals, so no tet is flat.
                Assert.NotEqual(0, Vector3d.CrossProduct(a, b) * c, 12);
            }
            Assert.Equal(new int[126], beam.Out<int>("tetrefs"));
            Assert.Equal(new[] { 1.0 }, beam.Out<double>("kappa"));
            Assert.Equal(16, beam.Out<int>("hots").Count(i => verts[i].Y == 0));
            Assert.Equal(16, beam.Out<int>("cold").Count(i => Math.Abs(verts[i].Y - 0.2) < 1e-6));
            // With 16 hots at y = 0 and 16 cold at y = 0.2 making up all 32, every hot lies on the
            // first face and every cold on the second.
            Assert.Equal(32, beam.Out<int>("hots").Count + beam.Out<int>("cold").Count);
            Assert.Equal(Refusal("Free"), beam.Warnings().Single());
        }

        [Fact]
        public void CondensationSolverStopsAtTheRefusal()
        {
            var box = new BoxTet().Solve(("nx", 3), ("ny", 3), ("nz", 3), ("bcDirection", 0));
            // Changes are appended after the base inputs, and Solve clears each named input before
            // filling it, so a change replaces the base value, as the single temperature set
            // against 27 vertices does below.
            Func<(string, object)[], CondensationSolver> solve = changes => new CondensationSolver().Solve(
                new[] { ("verts", (object)box.Out<Point3d>("verts")), ("tets", box.Out<int>("tets")), ("tetrefs", box.Out<int>("tetrefs")), ("D", 1e-10), ("hots", box.Out<int>("hots")), ("cold", box.Out<int>("cold")), ("boundaryVaporConc", new Interval(0.005, 0.015)), ("temps", Enumerable.Repeat(20.0, 27)) }.Concat(changes).ToArray());

            var refused = solve(new (string, object)[0]);
            Assert.Equal(Refusal("Free"), refused.Warnings().Single());
            Assert.Empty(refused.Errors());
            Assert.All(refused.Params.Output, p => Assert.Empty(p.Data));
            Assert.Equal("Error, the supplied list of temperatures should have the same length as the list of vertices.", solve(new[] { ("temps", (object)new[] { 20.0 }) }).Errors().Single());
            Assert.StartsWith("There is an unrealistically high diffusivity", solve(new[] { ("D", (object)2e-5) }).Errors().Single());
            Assert.Equal("The number of tetrefs must be exactly equal to the number of tet indices divided by four", solve(new[] { ("tetrefs", (object)new[] { 0 }) }).Errors().Single());
        }
    }
}
