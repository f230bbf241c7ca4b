using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Jp.Co.Elysium.InfiPoints.PtCsLib.Util
{
    /// <summary>
    /// Thin wrapper over the native EsLib.dll. Each public method forwards to one Esp export and
    /// passes its result back unchanged, except the config readers, which copy the value out of a
    /// buffer.
    /// </summary>
    internal class EsLib
    {
        const string EsLibName = "EsLib.dll";

        const int ES_STRING_SECTION_LENGTH_MAX = 260;
        const int ES_STRING_KEY_LENGTH_MAX = 260;
        const int ES_STRING_LENGTH_MAX = 1024;
        const int ES_LANGUAGE_STRING_LENGTH_MAX = 10;
        //! 設定ファイルのセクション名の最大文字列数
        const int ES_CONFIG_SECTION_LENGTH_MAX = 260;
        //! 設定ファイルのキー名の最大文字列数
        const int ES_CONFIG_KEY_LENGTH_MAX = 260;
        //! 設定ファイルの設定値の最大文字列数
        const int ES_CONFIG_VALUE_LENGTH_MAX = 1024;

        /// <summary>
        /// No CharSet is set, so string arguments are marshalled as ANSI, and bool returns and
        /// arguments as 4-byte Win32 BOOL values.
        /// </summary>
        [DllImport(EsLibName)] static extern void EspSetApplicationName(string szApplicationName);
        [DllImport(EsLibName)] static extern bool EspSetCompanyName(string szCompany);
        [DllImport(EsLibName)] static extern bool EspSetBasePath(string szPath);
        [DllImport(EsLibName)] static extern bool EspSetStringPoolPath(string szPath);
        [DllImport(EsLibName)] static extern bool EspSetStringPoolLanguage(string szLanguage);
        [DllImport(EsLibName)] static extern bool EspSetStringPoolDefaultLanguage(string szLanguage);
        [DllImport(EsLibName)] static extern IntPtr EspLoadString(string szFile, string szSection, string szKey);
        [DllImport(EsLibName)] static extern bool EspSetDefaultConfigPath(string szPath);
        [DllImport(EsLibName)] static extern bool EspSetUserConfigPath(string szPath);
        [DllImport(EsLibName)] static extern bool EspSetApplicationConfigFileName(string szFileName);
        /// <summary>
        /// szValue is an output buffer whose size is the capacity of the StringBuilder the caller
        /// passes.
        /// </summary>
        [DllImport(EsLibName)] static extern bool EspReadConfigString(string szSection, string szKey, StringBuilder szValue, string szFullPath);
        [DllImport(EsLibName)] static extern bool EspReadDefaultConfigString(string szSection, string szKey, StringBuilder szValue, string szFile = null);
        [DllImport(EsLibName)] static extern bool EspWriteConfigString(string szSection, string szKey, string szValue, string szFullPath);
        [DllImport(EsLibName)] static extern bool EspWriteConfigBool(string szSection, string szKey, bool bValue, string szFullPath);

        /// <summary>
        /// アプリケーション名の設定
        /// </summary>
        /// <param name="applicationName">アプリケーション名</param>
        public static void SetApplicationName(string applicationName)
        {
            EspSetApplicationName(applicationName);
        }

        /// <summary>
        /// 会社名の設定
        /// </summary>
        /// <param name="company">会社名</param>
        /// <returns>成功 <c>true</c>, 失敗 <c>false</c></returns>
        public static bool SetCompanyName(string company)
        {
            return EspSetCompanyName(company);
        }

        /// <summary>
        /// パスの設定
        /// </summary>
        /// <param name="path">パス</param>
        /// <returns>成功 <c>true</c>, 失敗 <c>false</c></returns>
        public static bool SetBasePath(string path)
        {
            return EspSetBasePath(path);
        }

        /// <summary>
        /// 文字列プールの言語設定
        /// </summary>
        /// <param name="language">言語</param>
        /// <returns>成功 <c>true</c>, 失敗 <c>false</c></returns>
        public static bool SetStringPoolLanguage(string language)
        {
            return EspSetStringPoolLanguage(language);
        }

        /// <summary>
        /// 文字列プールのデフォルト言語設定
        /// </summary>
        /// <param name="language">言語</param>
        /// <returns>成功 <c>true</c>, 失敗 <c>false</c></returns>
        public static bool SetStringPoolDefaultLanguage(string language)
        {
            return EspSetStringPoolDefaultLanguage(language);
        }

        /// <summary>
        /// 文字列プールの言語に対応した文字列の取得
        /// </summary>
        /// <param name="file">ファイル名</param>
        /// <param name="section">セクション名</param>
        /// <param name="key">キー名</param>
        /// <returns>文字列</returns>
        public static string LoadString(string file, string section, string key)
        {
            // The text is copied out of the returned pointer as ANSI, and the pointer is not
            // released here. A null pointer gives null.
            return Marshal.PtrToStringAnsi(EspLoadString(file, section, key));
        }

        /// <summary>
        /// デフォルトの設定ファイルパスの設定
        /// </summary>
        /// <param name="path">パス</param>
        /// <returns>成功 <c>true</c>, 失敗 <c>false</c></returns>
        public static bool SetDefaultConfigPath(string path)
        {
            return EspSetDefaultConfigPath(path);
        }

        /// <summary>
        /// アプリケーション設定ファイル名の設定
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <returns>成功 <c>true</c>, 失敗 <c>false</c></returns>
        public static bool SetApplicationConfigFileName(string fileName)
        {
            return EspSetApplicationConfigFileName(fileName);
        }

        /// <summary>
        /// 設定値の読み込み
        /// </summary>
        /// <param name="section">セクション名</param>
        /// <param name="key">キー名</param>
        /// <param name="value">設定値格納先</param>
        /// <param name="fullPath">フルパス</param>
        /// <returns>成功 <c>true</c>, 失敗 <c>false</c></returns>
        public static bool ReadConfig(string section, string key, ref string value, string fullPath)
        {
            // The capacity of 1024 characters is the buffer size the native call can fill.
            var buf = new StringBuilder(ES_CONFIG_VALUE_LENGTH_MAX);
            bool flag = EspReadConfigString(section, key, buf, fullPath);
            // On failure, value is left as it was, so a caller can preset a fallback before the
            // call.
            if (flag)
            {
                value = buf.ToString();
            }
            return flag;
        }

        /// <summary>
        /// 設定値の読み込み
        /// </summary>
        /// <param name="section">セクション名</param>
        /// <param name="key">キー名</param>
        /// <param name="value">設定値格納先</param>
        /// <param name="fullPath">フルパス</param>
        /// <returns>成功 <c>true</c>, 失敗 <c>false</c></returns>
        public static bool ReadConfig(string section, string key, ref int value, string fullPath)
        {
            string strval = "";
            // A read failure returns false with value unchanged, as in the string overload.
            bool flag = ReadConfig(section, key, ref strval, fullPath);
            if (!flag)
            {
                return flag;
            }
            int parsed;
            // int.TryParse uses the current culture and allows surrounding white space. " 12 "
            // gives 12, while "12a", "" or "3000000000" returns false and leaves value unchanged.
            if (!int.TryParse(strval, out parsed))
            {
                return false;
            }
            value = parsed;
            return true;
        }

        /// <summary>
        /// 設定値の読み込み
        /// </summary>
        /// <param name="section">セクション名</param>
        /// <param name="key">キー名</param>
        /// <param name="value">設定値格納先</param>
        /// <param name="file">ファイル名</param>
        /// <returns>成功 <c>true</c>, 失敗 <c>false</c></returns>
        public static bool ReadDefaultConfig(string section, string key, ref string value, string file = null)
        {
            var buf = new StringBuilder(ES_CONFIG_VALUE_LENGTH_MAX);
            // file defaults to null and is then passed to the native call as a null pointer.
            bool flag = EspReadDefaultConfigString(section, key, buf, file);
            if (flag)
            {
                value = buf.ToString();
            }
            return flag;
        }

        /// <summary>
        /// 設定値の書き出し
        /// </summary>
        /// <param name="section">セクション名</param>
        /// <param name="key">キー名</param>
        /// <param name="value">設定値</param>
        /// <param name="fullPath">フルパス</param>
        /// <returns>成功 <c>true</c>, 失敗 <c>false</c></returns>
        public static bool WriteConfig(string section, string key, string value, string fullPath)
        {
            return EspWriteConfigString(section, key, value, fullPath);
        }

        /// <summary>
        /// 設定値の書き出し
        /// </summary>
        /// <param name="section">セクション名</param>
        /// <param name="key">キー名</param>
        /// <param name="value">設定値</param>
        /// <param name="fullPath">フルパス</param>
        /// <returns>成功 <c>true</c>, 失敗 <c>false</c></returns>
        public static bool WriteConfig(string section, string key, bool value, string fullPath)
        {
            return EspWriteConfigBool(section, key, value, fullPath);
        }
    }
}
