/*
 * Defines the codes and interfaces used to describe errors. CommonType states what kind of check
 * or operation failed. MajorCode, MinorCode and ProcessType together place that failure:
 * HttpRequestUtil and XMLUtil combine one value of each into an ErrorCodesAndType that every
 * argument check in the class shares. IArgumentError and IParameterError pair a failed value's
 * name and number with its CommonType. IError carries two message texts.
 */
using System;

namespace TORVATRA.Error
{
    /// <summary>
    /// Codes are grouped by tens: 1–9 are argument checks, and 11–19 repeat the same kinds as
    /// parameter checks at ten higher, so ArgumentRange 3 pairs with ParameterRange 13. The 20s are
    /// XML, the 30s files, 40 network and 50 playback. 99 is a caught exception and 9999 is
    /// anything else.
    /// </summary>
    public enum CommonType
    {
        ArgumentNull        = 1,
        ArgumentEmpty       = 2,
        ArgumentRange       = 3,
        ArgumentType        = 4,
        ArgumentParse       = 5,
        ArgumentXMLPerse    = 7,
        ArgumentConvert     = 8,
        ArgumentMissMatch   = 9,

        ParameterNull        = 11,
        ParameterEmpty       = 12,
        ParameterRange       = 13,
        ParameterType        = 14,
        ParameterParse       = 15,
        ParameterXMLPerse    = 17,
        ParameterConvert     = 18,
        ParameterMissMatch   = 19,

        XMLParseError       = 20,
        XMLElementNotFound  = 21,
        XMLAttributeNotFound= 22,
        XMLValueEmpty       = 23,

        FileReadFailed      = 30,
        FileWriteFailed     = 31,
        FileDeleteFailed    = 32,
        CreateDirectory     = 33,
        FileUnauthorizedAccessException = 34,
        FileSecurityException = 35,
        FilePathTooLongException = 36,
        FileIOException = 37,
        FileNotWMV = 38,

        NetworkError        = 40,

        PlayError           = 50,

        CatchException      = 99,

        Other               = 9999,
    }

    /// <summary>
    /// Names the failing argument and gives its number and kind, so a handler can report which
    /// check failed without parsing message text. The utilities number their checks per class, so
    /// getIntValue in XMLUtil continues at 3 after getValue's 0 to 2.
    /// </summary>
    public interface IArgumentError
    {
        string ArgumentName { get; }
        int ArgumentNumber { get; }
        CommonType Type { get; }
    }

    public interface IError
    {
        string DisplayMessage { get; }
        string InnerMessage { get; }
    }

    /// <summary>
    /// Mirrors IArgumentError for the Parameter band of CommonType. The two interfaces share no
    /// base type, so code that handles both must test for each one separately.
    /// </summary>
    public interface IParameterError
    {
        string ParameterName { get; }
        int ParameterNumber { get; }
        CommonType Type { get; }
    }

    /// <summary>
    /// First of the three codes passed to ErrorCodesAndType. HttpRequestUtil and XMLUtil both pass
    /// Execute here, with MinorCode.Common as the second code.
    /// </summary>
    public enum MajorCode
    {
        Initialize          = 0,
        WebAPI              = 1,
        Playlist            = 2,
        Chapter             = 3,
        Operation           = 4,
        Setting             = 5,
        Play                = 6,
        License             = 7,
        Execute             = 8,
        Other               = 9
    }

    public enum MinorCode
    {
        Common              = 1,
        OnlyST              = 2,
        OnlyDL              = 3,
        OnlySample          = 4,
        STWMV               = 5,
        STSS                = 6,
        DLWMV               = 7,
        DLSS                = 8,
        Other               = 9
    }

    /// <summary>
    /// Third code, naming the component where an error arose. Values are roughly grouped in tens by
    /// area: the 10s cover playlist, chapter and license data, the 20s web API models, the 50s ASF
    /// objects and the 80s view models. HttpRequestUtil reports 6 and XMLUtil reports 7.
    /// </summary>
    public enum ProcessType
    {
        InitParam                   = 1,
        TORVATRASettings                 = 2,
        CultureSettings             = 3,
        LogSettings                 = 4,
        ByteConvertUtil             = 5,
        HttpRequestUtil             = 6,
        XMLUtil                     = 7,
        Command                     = 8,

        IPlaylist                   = 10,
        IPlaylistItem               = 11,

        IPlayInfo                   = 12,
        IPlayUri                    = 13,

        IChapterInfo                = 14,
        ChapterItem                 = 15,

        LicenseInfo                 = 16,

        PlayerInfo                  = 17,

        GetInitParamsModel          = 18,
        GetLODInitParamsModel       = 19,
        AbstractWebAPIModel         = 20,
        GetLicenseUIDModel          = 21,
        GetPurchasedPlayInfoModel   = 22,
        GetPurchasedPlaylistModel   = 23,
        GetSampleLicenseServerUriModel = 24,
        GetWWWEnvironment           = 25,
        GetLoginUriModel            = 26,
        GetPurchasedDataModel       = 27,
        GetPlayerInfoModel          = 28,
        GetSubtitlesModel           = 29,

        AnimationModel              = 30,
        LoginModel                  = 31,
        BitrateComboBoxModel        = 32,
        ChangeDisplayModeModel      = 33,
        ChapterModel                = 34,
        KeyboardModel               = 35,
        OpenFileModel               = 36,
        PlayListButtonModel         = 37,
        SeekBarModel                = 38,
        SeekTimeDisplayModel        = 39,
        SettingButtonModel          = 40,
        VolumeModel                 = 41,
        MediaModel                  = 42,
        WebLoginUri                 = 43,
        BitrateDisplayModel         = 44,

        GetLicenseUIDOpenApiModel   = 45,
        GetProtocolInfo             = 46,

        ASFObject                   = 50,
        ASFHeaderObject             = 51,
        ASFFilePropertiesObject     = 52,
        ASFFileStream               = 53,
        ASFExtendedContentEncryptionObject  = 54,

        MediaElementManager         = 60,
        TORVATRALicenseAcquirer          = 61,

        GetLODLiveStageInfoModel    = 70,

        MainViewModel               = 80,
        PlayListViewModel           = 81,
        SettingViewModel            = 82,
        WelcomeViewModel            = 83,
        LoginViewModel              = 84,
        WebLoginViewModel           = 85,
        InformationViewModel        = 86,
        CaptionsPresenterViewModel  = 87,
        CaptionListViewModel        = 88,

        LicenseProcessSettings      = 90,

        Other                       = 99
    }
}
