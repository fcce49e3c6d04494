/*
 * Shared constants: the Windows path separator and an equals sign.
 */
namespace AbstractNorlaniaAddIn
{
    public static class Cons
    {
        public const string cPATHSYM = "\\";
        public const string cEQ = "=";
    }
}
