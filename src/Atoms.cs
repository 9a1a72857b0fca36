using System.Collections.Generic;

namespace TRfemGH
{
    /// <summary>
    /// One use of a component: its type name and the number of vertices it handled.
    /// </summary>
    public class Atom
    {
        public readonly int vertexCount;
        public readonly string componentName;

        public Atom(int vertexCount, string componentName)
        {
            this.vertexCount = vertexCount;
            this.componentName = componentName;
        }
    }

    /// <summary>
    /// Every component records its use here.
    /// </summary>
    public static class Atoms
    {
        public static List<Atom> atoms = new List<Atom>();
    }
}
