/*
 * Exposes the build's fixed access privilege level, NDA, through a static read-only property.
 */
namespace LANLETRA.HDT.Functions
{
    public class Build
    {
        private const BUILD_PRIVILEGE accessPrivilege = BUILD_PRIVILEGE.NDA;
        public static BUILD_PRIVILEGE ACCESS_PRIVILEGE { get { return accessPrivilege; } }
    }
}
