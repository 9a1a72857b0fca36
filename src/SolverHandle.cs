using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;
using TRmath;

namespace TRmath
{
    /// <summary>
    /// The entry points of the native solver library poissonvol.
    /// </summary>
    internal static class Poissonvol
    {
        private const string Library = "poissonvol.dll";

        [DllImport(Library)] internal static extern IntPtr pv_open(int count, string[] options);
        [DllImport(Library)] internal static extern void pv_close(IntPtr solver);
        [DllImport(Library)] internal static extern int pv_licence(IntPtr solver, StringBuilder message, int capacity, out long leaseStart, out long leaseEnd);
        [DllImport(Library)] internal static extern void pv_macaddress(StringBuilder address, int capacity);
        [DllImport(Library)] internal static extern int pv_allocmesh3(IntPtr solver, double[] xyz, int vertexCount, int[] tets, int tetCount, int[] tetrefs, double[] coefficients, int coefficientCount, int[] hot, int hotCount, int[] cold, int coldCount, double tolerance, out int licenceCode, StringBuilder message, int capacity);
        [DllImport(Library)] internal static extern int pv_solve(IntPtr solver, double[] solutions, int capacity);
    }
}

namespace TRfemGH
{
    /// <summary>
    /// One instance of the native solver library poissonvol: its licence state, a mesh and the
    /// mesh's solution.
    /// </summary>
    public class SolverHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private const int MessageCapacity = 1024;
        private int vertexCount;

        /// <summary>
        /// False when poissonvol or one of its dependencies can't be loaded.
        /// </summary>
        public readonly bool dllfound;

        /// <summary>
        /// One value per vertex of the taken mesh, filled by solvep.
        /// </summary>
        public List<double> solutions = new List<double>();

        /// <summary>
        /// Opens a solver instance, handing it the given options.
        /// </summary>
        public SolverHandle(List<string> options) : base(true)
        {
            try
            {
                SetHandle(Poissonvol.pv_open(options.Count, options.ToArray()));
                dllfound = true;
            }
            catch (DllNotFoundException) { }
        }

        /// <summary>
        /// The licence code, its message and the lease's start and end (DateTime.MinValue without
        /// a lease).
        /// </summary>
        public Tuple<int, string, DateTime, DateTime> li()
        {
            var message = new StringBuilder(MessageCapacity);
            int code = Poissonvol.pv_licence(handle, message, message.Capacity, out long start, out long end);
            return Tuple.Create(code, message.ToString(), new DateTime(start), new DateTime(end));
        }

        /// <summary>
        /// The device ID that a licence is bound to.
        /// </summary>
        public string macaddress()
        {
            var address = new StringBuilder(64);
            Poissonvol.pv_macaddress(address, address.Capacity);
            return address.ToString();
        }

        /// <summary>
        /// Hands a mesh to the solver: the result (0 when the mesh is taken), the licence code and
        /// a message.
        /// </summary>
        public Tuple<int, int, string> allocMesh3(double[] xyz, int[] tets, int[] tetrefs, double[] coefficients, int[] hot, int[] cold, double tolerance)
        {
            var message = new StringBuilder(MessageCapacity);
            vertexCount = xyz.Length / 3;
            int result = Poissonvol.pv_allocmesh3(handle, xyz, vertexCount, tets, tets.Length / 4, tetrefs, coefficients, coefficients.Length, hot, hot.Length, cold, cold.Length, tolerance, out int licenceCode, message, message.Capacity);
            return Tuple.Create(result, licenceCode, message.ToString());
        }

        /// <summary>
        /// Solves the taken mesh into solutions; they stay empty when no mesh was taken.
        /// </summary>
        public void solvep()
        {
            var values = new double[vertexCount];
            solutions = values.Take(Poissonvol.pv_solve(handle, values, values.Length)).ToList();
        }

        protected override bool ReleaseHandle()
        {
            Poissonvol.pv_close(handle);
            return true;
        }
    }
}
