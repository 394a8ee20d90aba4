namespace App.Strings
{
    /// <summary>
    /// The add-in's texts, kept hidden from a reader: each returns its own name, except the few
    /// that a caller needs in a fixed form (the command's class name, the icons' pack URIs, the
    /// settings file filter, the log's date format and the family file pattern).
    /// </summary>
    internal static class LocalizedStrings
    {
        public static string GetString0() => nameof(GetString0);
        public static string GetString1() => nameof(GetString1);
        public static string GetString2() => nameof(GetString2);
        public static string GetString3() => nameof(GetString3);
        public static string GetString4() => typeof(RvFamilyPurge.EntryCommand).FullName;
        public static string GetString5() => nameof(GetString5);
        public static string GetString6() => "pack://application:,,,/RvFamilyPurge;component/Resources/Icon32.png";
        public static string GetString7() => "pack://application:,,,/RvFamilyPurge;component/Resources/Icon16.png";
        public static string GetString8() => nameof(GetString8);
        public static string GetString9() => nameof(GetString9);
        public static string GetString10() => nameof(GetString10);
        public static string GetString11() => nameof(GetString11);
        public static string GetString12() => nameof(GetString12);
        public static string GetString13() => nameof(GetString13);
        public static string GetString14() => nameof(GetString14);
        public static string GetString15() => nameof(GetString15);
        public static string GetString16() => nameof(GetString16);
        public static string GetString17() => nameof(GetString17);
        public static string GetString18() => "XML files (*.xml)|*.xml";
        public static string GetString19() => nameof(GetString19);
        public static string GetString20() => nameof(GetString20);
        public static string GetString21() => nameof(GetString21);
        public static string GetString22() => nameof(GetString22);
        public static string GetString23() => nameof(GetString23);
        public static string GetString24() => nameof(GetString24);
        public static string GetString25() => nameof(GetString25);
        public static string GetString26() => nameof(GetString26);
        public static string GetString27() => nameof(GetString27);
        public static string GetString84() => nameof(GetString84);
        public static string GetString85() => nameof(GetString85);
        public static string GetString86() => "yyyy-MM-dd_HH-mm-ss";
        public static string GetString87() => nameof(GetString87);
        public static string GetString88() => nameof(GetString88);
        public static string GetString89() => nameof(GetString89);
        public static string GetString90() => nameof(GetString90);
        public static string GetString91() => nameof(GetString91);
        public static string GetString92() => nameof(GetString92);
        public static string GetString93() => nameof(GetString93);
        public static string GetString94() => nameof(GetString94);
        public static string GetString95() => nameof(GetString95);
        public static string GetString96() => nameof(GetString96);
        public static string GetString97() => nameof(GetString97);
        public static string GetString98() => nameof(GetString98);
        public static string GetString99() => "*.rfa";
        public static string GetString100() => nameof(GetString100);
    }
}
