/*
 * Holds one DataTable in a static field that any code in the assembly can read or replace.
 */
namespace ClassLibrary1
{
    using System.Data;

    internal static class SharedData
    {
        internal static DataTable Table = new DataTable();
    }
}
