// Stand-in for the shipped builds' hidden string tables. The real tables decrypt their texts at
// run time; this one never holds them and answers each number with a placeholder such as
// "[4716]". Texts built from them (JSON keys, date and hash formats, log lines) are placeholders
// too.
namespace AbstractNorlaniaAddIn
{
    public static class StringTable
    {
        public static string Get(int number)
        {
            return "[" + number + "]";
        }
    }
}

namespace SelvoRio
{
    public static class StringTable
    {
        public static string Get(int number)
        {
            return AbstractNorlaniaAddIn.StringTable.Get(number);
        }
    }
}
