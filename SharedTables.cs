/*
 * Holds three static hashtables shared within the assembly; Primary stays null until something
 * assigns it.
 */
using System.Collections;
using System.Windows.Forms;

internal class SharedTables
{
    internal static Hashtable Primary = null;
    internal static Hashtable Secondary = new Hashtable(5);
    internal static Hashtable Tertiary = new Hashtable(2);
}
