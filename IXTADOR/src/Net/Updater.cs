/*
 * Checks for and downloads a new application version through the Downloader base. CheckToUpdate
 * keeps the caller's UpdaterHandler and starts downloading the version XML. OnVersionFileDownload
 * then parses the saved file into a VersionInfo, deletes the file, picks a message and calls that
 * handler on every path. DownloadDistrib downloads the CAB file and hands the caller's
 * NetworkHandler straight to Download. VersionInfo.ReadXml reads the Version, Comment and
 * ReleaseDate elements and reports failure by returning the exception.
 */
using System;
using IXTADOR.Net;
using System.IO;
using IXTADOR.Core;
using Microsoft.Win32;
using System.Xml;
using System.Net;
using IXTADOR.Basics;

namespace IXTADOR.Net
{
    public class VersionInfo
    {
        public Version version;
        public DateTime releaseDate;
        public string comment;

        /// <summary>
        /// Returns null on success or the exception that stopped it, already logged; the reader is
        /// closed in every case, so the caller must not use it afterwards.
        /// </summary>
        public Exception ReadXml(XmlReader reader)
        {
            Exception res = null;
            try
            {
                // Stops at the closing VersionInfo tag or at the end of input; elements with other
                // names are passed over.
                while (reader.Read() && !((reader.Name == "VersionInfo") && (reader.NodeType == XmlNodeType.EndElement)))
                {
                    if ((reader.Name == "Version") && (reader.NodeType == XmlNodeType.Element))
                    {
                        // Version's constructor throws on a malformed string, which ends the whole
                        // read through the outer catch.
                        version = new Version(reader.ReadString());
                    }
                    if ((reader.Name == "Comment") && (reader.NodeType == XmlNodeType.Element))
                    {
                        comment = reader.ReadString();
                    }
                    if ((reader.Name == "ReleaseDate") && (reader.NodeType == XmlNodeType.Element))
                    {
                        try
                        {
                            // Fixed positions: day from characters 0-1, month from 3-4 and year
                            // from 6-9, with characters 2 and 5 not checked; any failure here only
                            // sets MinValue and reading goes on.
                            string dr = reader.ReadString();
                            int day = int.Parse(dr.Substring(0, 2));
                            int month = int.Parse(dr.Substring(3, 2));
                            int year = int.Parse(dr.Substring(6, 4));
                            releaseDate = new DateTime(year, month, day);
                        }
                        catch
                        {
                            releaseDate = DateTime.MinValue;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Global.Log(this, exp, "Ошибка при чтении версии");
                res = exp;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return res;
        }
    }
    public class Updater : IXTADOR.Net.Downloader
    {
        /// <summary>
        /// The version file's name is also used to find its saved copy under Global.AppPath.
        /// </summary>
        public static Uri CAB_URL = new Uri("http://www.updates.example/cab/pda/app.cab");
        public static Uri VER_URL = new Uri("http://www.updates.example/cab/pda/app.xml");
        private static string ERR_MSG = "Ошибка";
        private static string ERR_MSG_WEB = "Ошибка сети";
        private static string ERR_MSG_PARSE_ERROR = "Ошибка чтения информации о версии";
        private static string ERR_MSG_WEB_ERROR = "Ошибка при загрузке. Проверьте настройки подключения к сети";

        /// <summary>
        /// Set by CheckToUpdate and called from OnVersionFileDownload, so CheckToUpdate has to run
        /// first.
        /// </summary>
        private UpdaterHandler handler;
        private NetworkHandler nethandler;


        public Updater()
        {
        }


        public void CheckToUpdate(ProgressDelegate progress, UpdaterHandler handler)
        {
            this.handler = handler;
            this.ActionTitle = "Проверка новой версии...";
            Download(VER_URL, progress, new NetworkHandler(this.OnVersionFileDownload));
        }


        /// <summary>
        /// Chooses one of three outcomes: a successful download is parsed, a failed one becomes a
        /// network or generic error message, and a cancelled one gets no message.
        /// </summary>
        protected virtual void OnVersionFileDownload(Object sender, NetworkResultEventArgs args)
        {
            Exception res = null;
            VersionInfo vInfo = null;
            if (args.Exception == null && !args.IsCancel)
            {
                try
                {
                    // Expects the downloaded file in Global.AppPath under the last segment of
                    // VER_URL, here app.xml.
                    string xmlFile = Path.Combine(Global.AppPath, Path.GetFileName(VER_URL.ToString()));
                    vInfo = new VersionInfo();
                    XmlTextReader xr = new XmlTextReader(xmlFile);
                    // With no resolver, DTDs and external entities are not fetched while parsing.
                    xr.XmlResolver = null;
                    xr.WhitespaceHandling = WhitespaceHandling.None;
                    xr.Normalization = true;
                    if ((res = vInfo.ReadXml(xr)) == null)
                        res = null;
                    try
                    {
                        // Deletion failures are ignored, since the parse result is already in res.
                        File.Delete(xmlFile);
                    }
                    catch
                    {
                    }
                    if (res != null)
                    {
                        args.Message = new DialogMessage(ERR_MSG_PARSE_ERROR, ERR_MSG, DialogMessage.IconType.Exclamation);
                    }
                }
                catch (Exception e)
                {
                    res = e;
                    args.Message = new DialogMessage(ERR_MSG_PARSE_ERROR, ERR_MSG, DialogMessage.IconType.Exclamation);
                }
            }
            else if (!args.IsCancel)
            {
                // Both branches show the same text; only a WebException gets the network title.
                if (args.Exception is WebException)
                {
                    WebException we = args.Exception as WebException;
                    args.Message = new DialogMessage(ERR_MSG_WEB_ERROR, ERR_MSG_WEB, DialogMessage.IconType.Exclamation);
                }
                else
                {
                    args.Message = new DialogMessage(ERR_MSG_WEB_ERROR, ERR_MSG, DialogMessage.IconType.Exclamation);
                }
            }
            else
            {
                args.Message = null;
            }
            // A download exception takes precedence over a parse error; vInfo is null unless the
            // download succeeded, and may be partly filled when parsing failed.
            handler(this, new UpdateResultEventArgs(args.IsCancel, args.Exception != null ? args.Exception : res, vInfo, args.Message));
        }

        /// <summary>
        /// Unlike the version check, the caller's handler gets the download result directly, with
        /// no parsing here.
        /// </summary>
        public virtual void DownloadDistrib(ProgressDelegate progress, NetworkHandler handler)
        {
            this.nethandler = handler;
            this.ActionTitle = "Загружается новая версия...";
            Download(CAB_URL, progress, handler);
        }
    }
}
