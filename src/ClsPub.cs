/*
 * Shared static state for the program's directory and the current account set, plus isBool, which
 * is true only for a boxed true: null, 1 or "true" give false.
 */
using System;
using System.IO;

namespace Pub_Class
{
    public static class ClsPub
    {
        //运行程序所在的目录,HXErp.ini 在此
        public static string AppPath = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);

        //当前帐套,由 ClsCNmaster.GetDataBase 设置
        public static string AccNumber = "";
        public static string AccName = "";

        public static bool isBool(object oValue)
        {
            return oValue is bool && (bool)oValue;
        }
    }
}
