// Stand-in for the program's hidden string table (its SQL, file names and formats).
// The table is the owner's and is left unrestored: every member throws, so every job that
// reaches it stops here until the owner's own table is put in its place.
namespace Text
{
    using System;

    public static class StringResources
    {
        public static string GetText14() => throw new NotSupportedException();
        public static string GetText19() => throw new NotSupportedException();
        public static string GetText20() => throw new NotSupportedException();
        public static string GetText21() => throw new NotSupportedException();
        public static string GetText22() => throw new NotSupportedException();
        public static string GetText23() => throw new NotSupportedException();
        public static string GetText24() => throw new NotSupportedException();
        public static string GetText25() => throw new NotSupportedException();
        public static string GetText26() => throw new NotSupportedException();
        public static string GetText27() => throw new NotSupportedException();
        public static string GetText28() => throw new NotSupportedException();
        public static string GetText29() => throw new NotSupportedException();
        public static string GetText30() => throw new NotSupportedException();
        public static string GetText31() => throw new NotSupportedException();
        public static string GetText32() => throw new NotSupportedException();
        public static string GetText33() => throw new NotSupportedException();
        public static string GetText34() => throw new NotSupportedException();
        public static string GetText35() => throw new NotSupportedException();
        public static string GetText36() => throw new NotSupportedException();
        public static string GetText37() => throw new NotSupportedException();
        public static string GetText38() => throw new NotSupportedException();
        public static string GetText39() => throw new NotSupportedException();
        public static string GetText40() => throw new NotSupportedException();
        public static string GetText41() => throw new NotSupportedException();
        public static string GetText42() => throw new NotSupportedException();
        public static string GetText43() => throw new NotSupportedException();
        public static string GetText44() => throw new NotSupportedException();
        public static string GetText45() => throw new NotSupportedException();
        public static string GetText46() => throw new NotSupportedException();
        public static string GetText47() => throw new NotSupportedException();
        public static string GetText48() => throw new NotSupportedException();
        public static string GetText49() => throw new NotSupportedException();
        public static string GetText50() => throw new NotSupportedException();
        public static string GetText51() => throw new NotSupportedException();
        public static string GetText52() => throw new NotSupportedException();
        public static string GetText53() => throw new NotSupportedException();
        public static string GetText54() => throw new NotSupportedException();
        public static string GetText55() => throw new NotSupportedException();
        public static string GetText56() => throw new NotSupportedException();
        public static string GetText57() => throw new NotSupportedException();
        public static string GetText58() => throw new NotSupportedException();
        public static string GetText59() => throw new NotSupportedException();
        public static string GetText60() => throw new NotSupportedException();
        public static string GetText61() => throw new NotSupportedException();
        public static string GetText62() => throw new NotSupportedException();
        public static string GetText63() => throw new NotSupportedException();
        public static string GetText64() => throw new NotSupportedException();
        public static string GetText65() => throw new NotSupportedException();
        public static string GetText66() => throw new NotSupportedException();
        public static string GetText67() => throw new NotSupportedException();
        public static string GetText68() => throw new NotSupportedException();
        public static string GetText69() => throw new NotSupportedException();
        public static string GetText70() => throw new NotSupportedException();
        public static string GetText71() => throw new NotSupportedException();
        public static string GetText72() => throw new NotSupportedException();
        public static string GetText73() => throw new NotSupportedException();
        public static string GetText74() => throw new NotSupportedException();
        public static string GetText75() => throw new NotSupportedException();
        public static string GetText76() => throw new NotSupportedException();
        public static string GetText77() => throw new NotSupportedException();
    }
}
