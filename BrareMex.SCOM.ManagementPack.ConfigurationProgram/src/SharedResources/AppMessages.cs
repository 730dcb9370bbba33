/*
 * Wraps MVVM Light's shared Messenger.Default in static helpers so view models can talk without
 * holding references to each other. Each nested helper pairs Send with Register and Unregister,
 * using a MessageType value as the token. A message reaches a handler only when both the token and
 * the payload type match what the handler registered. A handler must therefore be registered
 * before a Send to receive it.
 */
using System;
using GalaSoft.MvvmLight.Messaging;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.SharedResources
{
    public static class AppMessages
    {

        /// <summary>
        /// Screen-name constants; the ChangeMainScreen message carries plain strings, so these keep
        /// senders and receivers using identical values.
        /// </summary>
        public sealed class ViewTypes
        {
            public const string GatewaysView = "Gateways";
            public const string LogsView = "Logs";
            public const string ServiceView = "Service";
            public const string ServiceSettingsView = "ServiceSettings";
            public const string AboutView = "About";
        }

        /// <summary>
        /// Each value serves as a Messenger token, and a handler only hears a Send that uses the
        /// same value.
        /// </summary>
        public enum MessageType
        {
            ChangeMainScreen,
            ShowWaitScreen,
            CloseWaitScreen,
            GatewaysRefresh,
            LicenseRefresh,
            GatewaysNewClicked,
            GatewaysImportClicked,
            GatewaysEditClicked,
            GatewaysDeleteClicked,
            GatewaysSaveClicked,
            ServiceStartClicked,
            ServiceStopClicked,
            ServiceRestartClicked,
            LogsClicked
        }

        public static class ChangeMainScreenMessage
        {
            public static void Send(string screenName)
            {
                // Delivered only to handlers registered as Action<string> under the
                // ChangeMainScreen token.
                Messenger.Default.Send(screenName, MessageType.ChangeMainScreen);
            }

            public static void Register(object recipient, Action<string> action)
            {
                Messenger.Default.Register(recipient, MessageType.ChangeMainScreen, action);
            }

            public static void Unregister(object recipient, Action<string> action)
            {
                // Removes this recipient's action for string messages under any token, not just
                // ChangeMainScreen.
                Messenger.Default.Unregister(recipient, action);
            }
        }

        public static class ShowWaitScreen
        {
            public static void Send()
            {
                // The empty payload only satisfies the Action<string> signature; the token alone
                // carries the meaning.
                Messenger.Default.Send(string.Empty, MessageType.ShowWaitScreen);
            }

            public static void Register(object recipient, Action<string> action)
            {
                Messenger.Default.Register(recipient, MessageType.ShowWaitScreen, action);
            }

            public static void Unregister(object recipient, Action<string> action)
            {
                Messenger.Default.Unregister(recipient, action);
            }
        }

        public static class CloseWaitScreen
        {
            public static void Send()
            {
                Messenger.Default.Send(string.Empty, MessageType.CloseWaitScreen);
            }

            public static void Register(object recipient, Action<string> action)
            {
                Messenger.Default.Register(recipient, MessageType.CloseWaitScreen, action);
            }

            public static void Unregister(object recipient, Action<string> action)
            {
                Messenger.Default.Unregister(recipient, action);
            }
        }


        public static class GenericAppMessage
        {
            public static void Send(object o,MessageType eMsgType)
            {
                // Receivers get a non-null payload, e.g. Send(null, MessageType.GatewaysRefresh)
                // delivers a fresh empty object.
                if (o == null)
                {
                    o = new object();
                }
                // The payload type is object, so a handler registered as Action<string> under
                // ChangeMainScreen is not reached even with that token.
                Messenger.Default.Send(o, eMsgType);
            }

            public static void Register(object recipient,object token, Action<object> action)
            {
                // The token may be any object but must equal the one passed to Send, typically a
                // MessageType value.
                Messenger.Default.Register(recipient,token, action);
            }

            public static void Unregister(object recipient, Action<object> action)
            {
                Messenger.Default.Unregister(recipient, action);
            }
        }
       
    }
}
