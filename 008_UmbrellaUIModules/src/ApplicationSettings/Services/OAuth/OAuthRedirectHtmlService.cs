using System.Net;
using UmbrellaUIModules.Properties;

namespace UmbrellaUIModules.ApplicationSettings.Services.OAuth;

/// <summary>
/// Builds the page the sign-in redirect shows in the browser for each outcome.
/// </summary>
public static class OAuthRedirectHtmlService
{
    public enum OAuthSignInResult
    {
        Ok,
        Error,
        Cancel,
    }

    public static string GetRedirectHtml(OAuthSignInResult result)
    {
        // Any value but Ok or Cancel, Error included, shows the error text.
        var (title, message) = result switch
        {
            OAuthSignInResult.Ok => (Resources.MESSAGE_OAUTH_SIGNIN_COMPLETE_TITLE, Resources.MESSAGE_OAUTH_SIGNIN_COMPLETE_MESSAGE),
            OAuthSignInResult.Cancel => (Resources.MESSAGE_OAUTH_SIGNIN_CANCEL_TITLE, Resources.MESSAGE_OAUTH_SIGNIN_CANCEL_MESSAGE),
            _ => (Resources.MESSAGE_OAUTH_SIGNIN_ERROR_TITLE, Resources.MESSAGE_OAUTH_SIGNIN_ERROR_MESSAGE),
        };

        // Every resource text is HTML-encoded, so characters like < or & show literally instead of
        // becoming markup.
        return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(title)
            + "</title></head><body><h1>" + WebUtility.HtmlEncode(title)
            + "</h1><p>" + WebUtility.HtmlEncode(message)
            + "</p><footer>" + WebUtility.HtmlEncode(Resources.MESSAGE_OAUTH_SIGNIN_COPYRIGHT)
            + "</footer></body></html>";
    }
}
