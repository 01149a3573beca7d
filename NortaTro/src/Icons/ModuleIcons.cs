/*
 * Holds one single-character glyph string per app module in static fields, so callers read
 * ModuleIcons.X without creating an instance.
 */
namespace NortaTro.Icons
{
    public class ModuleIcons
    {
        public ModuleIcons()
        {
        }

        /// <summary>
        /// These fields are static but not readonly, so reassigning one changes that glyph for
        /// every later reader.
        /// </summary>
        public static string Wage = "\uf017";              //fa-clock
        public static string DeliveryNotes = "\uf570";
        public static string ProofOfPerformance = "\uf872";
        public static string Documentation = "\uf1c5"; //fa-file-image
        public static string Appointments = "\uf073"; //fa-calendar
        public static string OrderPartialGroups = "\uf4d1";
    }
}
