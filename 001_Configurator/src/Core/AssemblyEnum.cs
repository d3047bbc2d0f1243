/*
 * Enumerates an AssemblyData array: position starts at -1, MoveNext advances it, and Current turns
 * an out-of-range read into InvalidOperationException, as IEnumerator requires.
 */
using System.Collections;

namespace Configurator.Core
{
    internal class AssemblyEnum : IEnumerator
    {
        public AssemblyData[] Assemblies;
        int position = -1;

        //constructor
        public AssemblyEnum(AssemblyData[] list)
        {
            Assemblies = list;
        }

        public bool MoveNext()
        {
            position++;
            // Returns false once position reaches Length, and returns false at once for an empty
            // array.
            return position < Assemblies.Length;
        }

        public void Reset()
        {
            position = -1;
        }

        public object Current
        {
            get
            {
                try
                {
                    return Assemblies[position];
                }
                catch (System.IndexOutOfRangeException)
                {
                    throw new System.InvalidOperationException();
                }
            }
        }

    }
}
