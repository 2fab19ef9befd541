using System.Configuration;
using System.Reflection;

namespace LorviVia.utils;

/// <summary>
/// The program's settings from the appSettings of its App.config, its version, and the id of the
/// logged-in user.
/// </summary>
public static class SettingsUtil
{
    private static int? userId;

    public static string APIURL => ConfigurationManager.AppSettings["APIURL"];
    public static string APIKEY => ConfigurationManager.AppSettings["APIKEY"];
    public static string OPMCLIENTUPDATEURL => ConfigurationManager.AppSettings["OPMCLIENTUPDATEURL"];
    public static string OPMUPDATEBASICAUTHUSER => ConfigurationManager.AppSettings["OPMUPDATEBASICAUTHUSER"];
    public static string OPMUPDATEBASICAUTHPASSWORD => ConfigurationManager.AppSettings["OPMUPDATEBASICAUTHPASSWORD"];
    public static string TITLE => ConfigurationManager.AppSettings["TITLE"];
    public static string MENUCOLOR => ConfigurationManager.AppSettings["MENUCOLOR"];
    public static string OPMHELPSUPPORTLINK => ConfigurationManager.AppSettings["OPMHELPSUPPORTLINK"];
    public static string WIBUKEYRUNTIMELINK => ConfigurationManager.AppSettings["WIBUKEYRUNTIMELINK"];

    /// <summary>Major.Minor of the program's version.</summary>
    public static string GetVersion() => Assembly.GetEntryAssembly()?.GetName().Version?.ToString(2);

    /// <summary>Major.Minor.Patch of the program's version.</summary>
    public static string GetVersionPatch() => Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3);

    public static void SetUserId(int? id) => userId = id;

    public static int? GetUserId() => userId;
}
