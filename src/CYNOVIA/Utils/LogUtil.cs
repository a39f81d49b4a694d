/*
 * Collects Unity log messages into a capped, colour-tagged list and passes them on. Messages that
 * are not filtered out go to the syslog client once it has started, warnings, errors and
 * exceptions are reported through Stat, and errors and exceptions raise an error dialog. After the
 * first exception, later ones reach only syslog until Reset clears the latch.
 */
using System;
using System.Collections.Generic;

namespace CYNOVIA.Utils
{
    using UnityEngine;
    using Stats;
    using UI.PopupControllers;
    using SyneMex.ServerComs.Models;
    using CYNOVIA.Models;

    public static class LogUtil
    {
        /// <summary>
        /// AddLog removes the oldest entry once this many are stored.
        /// </summary>
        private const int MAX_LOG_LENGTH = 100;

        public static List<string> Log { get { return _log; } }
        public static bool ExceptionEncountered { get { return _logExceptionSent; } }

        private static bool _logExceptionSent = false;
        private static List<string> _log = new List<string>();

        public static void HandleLog(string logString, string stackTrace, LogType type)
        {
            // Messages containing any of these substrings are dropped before they reach syslog or
            // the list.
            if (logString.Contains("FMOD") || logString.Contains("createChannelGroup") || logString.Contains("App - ") || logString.Contains("ZendeskRequest"))
            {
                return;
            }

            stackTrace = string.IsNullOrEmpty(stackTrace) ? "No Stack Trace" : stackTrace;

            // Errors, warnings and exceptions keep the stack trace on a line after the message,
            // while asserts and plain logs store only the message.
            string logWithStack = string.Format("{0}\n{1}", logString, stackTrace);

            // Syslog gets only the bare message, for every type, including exceptions that arrive
            // after the latch is set.
            if (SyslogClient.Instance.Started)
            {
                SyslogClient.Instance.Send(type, logString);
            }

            switch (type)
            {
                case LogType.Error:
                    AddLog(logWithStack, type);
                    Stat.ErrorMinor(logWithStack);
                    DisplayErrorPopup(logWithStack);
                    break;

                case LogType.Assert:
                    AddLog(logString, type);
                    break;

                case LogType.Warning:
                    AddLog(logWithStack, type);
                    Stat.ErrorWarning(logWithStack);
                    break;

                case LogType.Log:
                    AddLog(logString, type);
                    break;

                case LogType.Exception:
                    // Only the first exception since Reset is listed, reported and shown, so a
                    // cascade of exceptions raises a single dialog.
                    if (!_logExceptionSent)
                    {
                        AddLog(logWithStack, type);
                        Stat.ErrorMajor(logWithStack);
                        DisplayErrorPopup(logWithStack);
                        _logExceptionSent = true;
                    }
                    break;
            }
        }

        public static void Reset()
        {
            _logExceptionSent = false;
        }

        private static void DisplayErrorPopup(string logString)
        {
            // Players with canCheat see the full message and stack in a scrolling dialog; others
            // see a generic message, or a no-internet message plus a stat when the network is
            // unreachable.
            if (BaseModel<PlayerModel>.Instance.canCheat)
            {
                ErrorDialogController.AddErrorDialogWithScrolling(logString);
            }
            else
            {
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    ErrorDialogController.AddErrorDialog("Uh oh. There is no internet connection.");
                    Stat.ErrorNoInternet();
                }
                else
                {
                    ErrorDialogController.AddErrorDialog("Uh oh. Something went wrong. Our Engineers are looking into it.\nPlease Restart the App.");
                }
            }
        }
        
        private static void AddLog(string logMessage, LogType type)
        {
            string color = "white";

            switch (type)
            {
                case LogType.Warning:
                    color = "yellow";
                    break;

                case LogType.Assert:
                case LogType.Error:
                case LogType.Exception:
                    color = "red";
                    break;
            }

            if (_log.Count >= MAX_LOG_LENGTH)
            {
                _log.RemoveAt(0);
            }

            // Each entry is a rich-text colour tag, the local long time, the message and a
            // newline; warnings are yellow, asserts, errors and exceptions are red, and all others
            // are white.
            _log.Add(string.Format("<color=\"{0}\">{1} : {2}\n", color, DateTime.Now.ToLongTimeString(), logMessage));
        }
    }
}
