/*
 * Carries the result of one authorization attempt, its final state and the collected token data,
 * from the authorization service to its completion event's subscribers.
 */
using System;
using Umbrella.Common.Data.OAuth;

namespace UmbrellaUIModules.ApplicationSettings.Services.OAuth
{
    public class AuthorizeCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// OAuth状态
        /// </summary>
        public OAuthState State { get; set; }

        /// <summary>
        /// OAuth数据
        /// </summary>
        public OAuthData OAuthData { get; set; }
    }
}
