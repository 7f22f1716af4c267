/*
 * Collects exceptions handed in together with the method they came from. Each one is logged
 * through the global log handler and raises ExceptionCaught. On request, the collected list is
 * mailed as one HTML report. AddException appends under a lock on lxExceptions. ReportExceptions
 * counts the entries under that same lock, builds the body through GetExceptionPreview and
 * GetExceptionDescriptions, sends it over SMTP, and only after a successful send removes what it
 * reported. C# locks are reentrant, so the nested lock taken while building the body on the same
 * thread does not block.
 */
using MileDor.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using static MileDor.Bot.Utils.EventHandler;

namespace MileDor.Bot.Utils
{
    class ExceptionManager
    {
        /// <summary>
        /// Starts with an empty handler, so invoking it when no one has subscribed does nothing.
        /// </summary>
        internal event EmptyEvent ExceptionCaught = () => { };

        /// <summary>
        /// When false, AddException drops new exceptions entirely: nothing is stored, logged or
        /// signalled.
        /// </summary>
        internal bool bAllowCollection = true;

        /// <summary>
        /// Every change to this list, and every walk over it, holds a lock on the list itself.
        /// </summary>
        List<ExceptionInfo> lxExceptions = new List<ExceptionInfo>();

        /// <summary>
        /// Pairs the method where an exception was caught with the exception, so each report entry
        /// can name both.
        /// </summary>
        private class ExceptionInfo
        {
            internal ExceptionInfo(System.Reflection.MethodBase xMethodBase, System.Exception xCaughtException)
            {
                try
                {
                    this.m_xMethodBase = xMethodBase;
                    this.m_xCaughtException = xCaughtException;
                }
                catch (Exception ex)
                {
                    Globals.m_xLogHandler.LogError(ex.ToString());
                    throw;
                }
            }

            internal System.Reflection.MethodBase m_xMethodBase;
            internal System.Exception m_xCaughtException;
        }

        /// <summary>
        /// Stores the pair, then logs the exception text and fires ExceptionCaught. Any failure
        /// along the way is only logged, so callers never see an exception from this method.
        /// </summary>
        internal void AddException(System.Reflection.MethodBase m_sMethod, System.Exception m_xMainException)
        {
            try
            {
                if (!bAllowCollection)
                    return;

                lock (lxExceptions)
                    lxExceptions.Add(new ExceptionInfo(m_sMethod, m_xMainException));

                Globals.m_xLogHandler.LogError(m_xMainException.ToString());

                if (ExceptionCaught != null)
                {
                    ExceptionCaught.Invoke();
                }
            }
            catch (Exception xEx)
            {
                Globals.m_xLogHandler.LogError(xEx.ToString());
            }
        }

        internal bool HasException()
        {
            try
            {
                if (lxExceptions.Count() > 0)
                    return true;

                return false;
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                // A failure here is recorded through AddException before the wrapping exception
                // goes to the caller.
                AddException(System.Reflection.MethodBase.GetCurrentMethod(), e);
                throw new Exception("Could not report the listed exceptions", e);
            }
        }

        internal void ReportExceptions()
        {
            try
            {
                lock (lxExceptions)
                {
                    // With an empty list nothing is mailed and nothing changes.
                    if (lxExceptions.Count() == 0)
                        return;
                }


                using (var xMail = new MailMessage("reporter@sender.example", "developer@recipient.example"))
                {
                    xMail.IsBodyHtml = true;
                    xMail.Subject = $"Exception Report DordaTor ver. {Globals.m_xBotInfo?.GetVersion()} [{Globals.m_xBotInfo?.GetBranch()}]";
                    // Counts the entries that went into the body while still holding the lock, so
                    // the later removal matches exactly what was mailed.
                    int iReported;
                    lock (lxExceptions)
                    {
                        xMail.Body = GetExceptionPreview();
                        iReported = lxExceptions.Count;
                    }

                    SmtpClient client = new SmtpClient
                    {
                        Port = 587,
                        DeliveryMethod = SmtpDeliveryMethod.Network,
                        UseDefaultCredentials = false,
                        Credentials = new System.Net.NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD"),
                        EnableSsl = true,
                        Host = "smtp.web.de"
                    };

                    using (client)
                        client.Send(xMail);

                    // Removes only the first iReported entries. If 3 were mailed and 2 more
                    // arrived during Send, the 2 newer ones stay for the next report. If Send
                    // throws, this step is skipped and every entry remains.
                    lock (lxExceptions)
                        lxExceptions.RemoveRange(0, iReported);
                }
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                // Logs the failure and rethrows it wrapped, so the caller sees that the report was
                // not sent.
                throw new Exception("Could not report the listed exceptions", e);
            }
        }

        internal string GetExceptionPreview()
        {
            try
            {
                string sHtmlBody;

                sHtmlBody = Resources.ExceptionHTMLTop; 
                sHtmlBody += GetExceptionDescriptions();
                sHtmlBody += Resources.ExceptionHTMLBottom;

                return sHtmlBody;
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                throw;
            }
        }

        string GetExceptionDescriptions()
        {
            try
            {
                string sBody = "";

                lock (lxExceptions)
                {
                    foreach (var xExceptionInfo in lxExceptions)
                    {
                        // Fills the entry template's three placeholders with the method name, the
                        // full exception text and its stack trace.
                        sBody += Resources.ExceptionHTMLEntry.Replace("#/ErrorName/#", xExceptionInfo.m_xMethodBase.Name).Replace("#/ErrorDescription/#", xExceptionInfo.m_xCaughtException.ToString()).Replace("#/ErrorStack/#", xExceptionInfo.m_xCaughtException.StackTrace);

                        // Compares by reference against the final element, so the separator goes
                        // only between entries. With 3 entries the result is entry, separator,
                        // entry, separator, entry.
                        if (xExceptionInfo != lxExceptions.Last())
                            sBody += Resources.ExceptionHTMLSeperator;
                    }
                }

                return sBody;
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                throw;
            }
        }
    }
}
