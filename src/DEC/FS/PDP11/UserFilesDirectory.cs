/*
 * Models a DOS-11 user files directory. It keeps its name without brackets, plus an optional UIC
 * whose code also serves as the UIC-format name. All three constructors and the UIC setter go
 * through Init, so these fields change together. DirectoryName and DirectoryParts rebuild
 * bracketed forms from the bare name on each read. The static helpers decide whether a name looks
 * like a UIC pair by requiring each part to convert through OctalConverters.Octal to at most 255.
 */
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.DEC.OS.PDP11;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Converters;

namespace Ru.RenleRen.DEC.FS.PDP11;

/// <summary>
/// Каталог файлов пользователя DOS-11.
/// </summary>
public class UserFilesDirectory : BDirectory
{
    #region private

    /// <summary>
    /// ID-код пользователя.
    /// </summary>
    private UIC? uic;

    /// <summary>
    /// Имя каталога в формате UIC.
    /// </summary>
    private string uicFormatDirectoryName;

    /// <summary>
    /// Имя каталога.
    /// </summary>
    private string directoryName;

    #endregion

    public UserFilesDirectory(BFileSystem parent)
        : base(parent)
    {
        // An empty name gives empty DirectoryName and SimpleDirectoryName values instead of null
        // ones.
        this.Init(null, string.Empty);
    }

    public UserFilesDirectory(BFileSystem parent, UIC uic)
        : base(parent)
    {
        this.Init(uic, uic.UserIdentificationCode);
    }

    public UserFilesDirectory(BFileSystem parent, string directoryName)
        : base(parent)
    {
        this.Init(null, directoryName);
    }

    #region Properties

    /// <summary>
    /// ID-код пользователя.
    /// </summary>
    public UIC? UIC
    {
        get => uic;
        // Assigning null clears the UIC and its UIC-format name but keeps the current plain name.
        // Any other value replaces the plain name with that UIC's code.
        set => this.Init(value, value?.UserIdentificationCode ?? directoryName);
    }

    /// <inheritdoc cref="BDirectory.DirectoryName"/>
    public override string DirectoryName
    {
        // A stored name of "1,2" reads back as "[1,2]". An empty name reads as empty rather than
        // "[]".
        get => StringHelpers.IsNotNullOrEmpty(directoryName) ? $"[{directoryName}]" : string.Empty;

        set
        {
            if (StringHelpers.IsNotNullOrEmpty(value))
            {
                // TrimStart and TrimEnd drop every leading '[' and trailing ']'. This setter
                // leaves the UIC and the UIC-format name untouched.
                directoryName = value.TrimStart('[').TrimEnd(']');
            }
            else
            {
                directoryName = string.Empty;
            }
        }
    }

    /// <inheritdoc cref="BDirectory.SimpleDirectoryName"/>
    public override string SimpleDirectoryName => directoryName;

    /// <summary>
    /// Имя каталога в формате UIC.
    /// </summary>
    public string UICFormatDirectoryName => uicFormatDirectoryName;

    /// <inheritdoc cref="BDirectory.DirectoryParts"/>
    public override string[] DirectoryParts
    {
        get
        {
            string[] result;
            // When a UIC is set, its code becomes the only part. Otherwise the parts come from the
            // dot-separated bare name.
            if (StringHelpers.IsNullOrEmpty(this.UICFormatDirectoryName))
            {
                if (StringHelpers.IsNotNullOrEmpty(directoryName))
                {
                    result = directoryName.Split('.');

                    // Only the first part is tested, yet the outcome decides whether brackets are
                    // dropped for every part.
                    var noBrackets = StringHelpers.IsCSEQ(result[0], MetaFiles.MetaFilesDirectoryName) || StringHelpers.IsCSEQ(result[0], MetaFiles.LostAndFoundDirectoryName);
                    string openBracket = noBrackets ? "" : "[";
                    string closeBracket = noBrackets ? "" : "]";

                    for (int num = 0; num < result.Length; num++)
                    {
                        // A six-character part that passes IsNoNamed is rewritten from the
                        // UserIdentificationCode of a UIC built from it. That code's own brackets
                        // are removed before the chosen ones are added.
                        if (IsNoNamed(result[num]))
                        {
                            UIC uic = new UIC(result[num]);
                            result[num] = openBracket + uic.UserIdentificationCode.TrimStart('[').TrimEnd(']') + closeBracket;
                        }
                        else
                        {
                            result[num] = openBracket + result[num] + closeBracket;
                        }
                    }
                }
                else
                {
                    // An empty name still yields one empty part, never an empty array.
                    result = new[] { string.Empty };
                }
            }
            else
            {
                result = new[] { this.UICFormatDirectoryName };
            }

            return result;
        }
    }

    #endregion

    #region private

    /// <summary>
    /// Инициализация.
    /// </summary>
    private void Init(UIC? uic, string directoryName)
    {
        this.uic = uic;
        if (GenericHelpers.IsNotNull<UIC>(uic))
        {
            this.uicFormatDirectoryName = uic.UserIdentificationCode;
        }
        else
        {
            this.uicFormatDirectoryName = null;
        }

        // The name must not be null, because the trim calls would throw.
        this.directoryName = directoryName.TrimStart('[').TrimEnd(']');
    }

    #endregion

    #region static

        /// <summary>
        /// Returns true only for a "group,member" pair shorter than 8 characters after bracket
        /// trimming, where both parts pass IsGoodUFDPart and both are above zero. For example,
        /// "[0,5]" gives false because group is 0.
        /// </summary>
        public static bool IsNotNamedAndNotZeroZero(string dirName)
        {
            bool result = false;
            dirName = dirName.TrimStart('[').TrimEnd(']');
            // Names of 8 or more characters are never treated as a pair, so they give false here.
            if (dirName.Length < 8)
            {
                string[] splt = dirName.Split(',');
                if (splt.Length == 2)
                {
                    int member = 0;
                    int group;
                    result = IsGoodUFDPart(splt[0], out group) && IsGoodUFDPart(splt[1], out member);
                    if (result)
                    {
                        result = group > 0 && member > 0;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns false only for a short comma pair whose parts both pass IsGoodUFDPart; any other
        /// shape counts as named. Because of short-circuiting, the second part is checked only if
        /// the first is good.
        /// </summary>
        public static bool IsNamed(string dirName)
        {
            bool result = true;
            dirName = dirName.TrimStart('[').TrimEnd(']');
            if (dirName.Length < 8)
            {
                string[] splt = dirName.Split(',');
                if (splt.Length == 2)
                {
                    result = !IsGoodUFDPart(splt[0], out int uicPart) || !IsGoodUFDPart(splt[1], out uicPart);
                }
            }

            return result;
        }

        /// <summary>
        /// Requires exactly six characters after trimming, split into two 3-character halves that
        /// must both pass IsGoodUFDPart. A comma form such as "1,2" is never accepted here.
        /// </summary>
        public static bool IsNoNamed(string dirName)
        {
            bool result = false;
            dirName = dirName.TrimStart('[').TrimEnd(']');
            if (dirName.Length == 6)
            {
                string uicPartFirst = dirName[..3];
                string uicPartSecond = dirName[3..];
                int uicPart;
                result = IsGoodUFDPart(uicPartFirst, out uicPart) && IsGoodUFDPart(uicPartSecond, out uicPart);
            }

            return result;
        }

        /// <summary>
        /// Хорошая ли часть имени каталога.
        /// </summary>
        /// <param name="part">Часть.</param>
        /// <param name="uicPart">Число для функции.</param>
        private static bool IsGoodUFDPart(string part, out int uicPart)
        {
            bool result = false;
            uicPart = 0;
            try
            {
                uicPart = OctalConverters.Octal(part);
                result = uicPart <= 255;
            }
            catch
            {
                // ignored
            }

            return result;
        }
    #endregion
}
