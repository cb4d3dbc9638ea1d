/*
 * Sends one protocol request over HTTP POST, trying the addresses in a shared static list in turn,
 * and hands the XML reply to the calling protocol object and to static listeners. Send starts a
 * worker thread for each attempt and polls it while pumping Windows Forms messages. ProcessWorker
 * builds the request through IProtocol.CreateRequest, optionally wraps it in a TripleDES envelope,
 * posts it and loads the reply into an XmlTextReader. The worker reports back only through
 * instance flags (isWorking, isNeedsNextUrl, isSuccess, protocolState), which Send reads after the
 * wait. All instances share the address order, the last working address and the byte counters, and
 * the last two are saved and restored as XML; static helpers turn network errors and server result
 * codes into user-facing texts.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Collections;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Xml.Schema;
using System.Xml.Serialization;

using IXTADOR.Core;
using IXTADOR.Basics;

namespace IXTADOR.Net
{
    /// <summary>
    /// Сетевое соединение.
    /// </summary>
    public sealed class HTTPConnection:
        IProgressGenerator, IXmlStorable, IXmlSerializable, IDisposable
    {
        #region Константы

        /// <summary>
        /// Таймаут ответа сервера в (мсек)
        /// </summary>
        private const int HTTP_REQUEST_TIMEOUT = 30000;

        #region Тексты сообщений об ошибках

        /// <summary>
        /// Chosen by GetReason from the ProtocolState of a failed run; a network-specific sentence
        /// may then be appended.
        /// </summary>
        private const string MSG_ERR_BADREQUEST =
            "Ошибка при формировании запроса.";
        private const string MSG_ERR_SEND =
            "Ошибка при передаче запроса на сервер.";
        private const string MSG_ERR_RECEIVE =
            "Ошибка при получении ответа от сервера.";
        private const string MSG_ERR_READRESPONSE =
            "Ошибка при анализе ответа от сервера.";
        private const string MSG_ERR_UNKNOWN =
            "Неизвестная ошибка при обмене данных с сервером.";

        // WebExceptionStatus.Timeout
        private const string MSG_ERR_NET_TIMEOUT =
            "Сервер не ответил вовремя. Повторите запрос.";

        // WebExceptionStatus.ProtocolViolation
        private const string MSG_ERR_NET_PROTOCOLVIOLATION =
            "Неверный ответ от сервера. Повторите запрос.";

        // WebExceptionStatus.ConnectionClosed
        private const string MSG_ERR_NET_CONNECTIONCLOSED =
            "Соединение преждевременно закрыто. Повторите запрос";

        private const string MSG_ERR_NET_EMPTYRESPONSE =
            "Сервер ответил неверно. Повторите запрос";

        private const string MSG_ERR_NET_ERROR =
            "Проверьте настройки сети";

        #endregion // Тексты сообщений об ошибках

        #region Заголовки сообщений об ошибках

        /// <summary>
        /// GetReason starts with the general caption and switches to the network one whenever the
        /// exception is a WebException.
        /// </summary>
        private const string MSG_CAPTION_GENERAL = "Ошибка";
        private const string MSG_CAPTION_NET = "Ошибка сети";

        private const string PROGRESS_MSG_COLD = "";
        private const string PROGRESS_MSG_PREPARE = "Подготовка к передаче...";
        private const string PROGRESS_MSG_SEND = "Отправляется запрос...";
        private const string PROGRESS_MSG_RECEIVE = "Ожидается ответ...";
        private const string PROGRESS_MSG_PARSE = "Анализ ответа...";
        private const string PROGRESS_MSG_CLOSECONNECTION = "Закрывается соединение...";

        #endregion // Заголовки сообщений об ошибках

        #region Целочисленные прогрессы

        /// <summary>
        /// Percent scale from 0 to 100, one value per stage; closing (80) is placed before parsing
        /// (90).
        /// </summary>
        private const int PROGRESS_VAL_COLD = 0;
        private const int PROGRESS_VAL_PREPARE = 10;
        private const int PROGRESS_VAL_SEND = 30;
        private const int PROGRESS_VAL_RECEIVE = 60;
        private const int PROGRESS_VAL_CLOSECONNECTION = 80;
        private const int PROGRESS_VAL_PARSE = 90;
        private const int PROGRESS_VAL_FINISH = 100;

        #endregion // Целочисленные прогрессы

        #endregion // Константы

        #region Поля

        #region Слушатели

        /// <summary>
        /// Raised by Send with a null sender before the protocol object sees the result; a handler
        /// that sets Handled stops HandleResult and the reading of the message tail.
        /// </summary>
        public static event ProtocolHandler ProtocolListener;

        /// <summary>
        /// Обработчик события изменения данных о трафике.
        /// </summary>
        public static event EventHandler TrafficChanged;

        #endregion // Слушатели

        #region Адреса

        /// <summary>
        /// The static constructor adds these to urlList in this order, which is the initial order
        /// in which they are tried.
        /// </summary>
        private static System.Uri URL0 = new Uri("http://app1.payments.example/term2/xmlutf.jsp");
        private static System.Uri URL1 = new Uri("http://app1.payments.example:8080/term2/xmlutf.jsp");
        private static System.Uri URL2 = new Uri("http://www.payments.example/term2/xmlutf.jsp");
        /// <summary>
        /// Order of this list is the order Send tries addresses; the RecentSuccessUrl getter and
        /// Send's failure branch both reorder it, and it is shared by every instance.
        /// </summary>
        private static ArrayList urlList = new ArrayList();

        /// <summary>
        /// Reading this property has a side effect: the returned address is moved to the front of
        /// urlList, so it is tried first. With list [A,B,C] and recent B, a get leaves [B,A,C].
        /// </summary>
        public static Uri RecentSuccessUrl
        {
            get
            {
                // With nothing remembered yet, the first list entry is taken as the working
                // address.
                if (recentSuccessUrl == null)
                {
                    recentSuccessUrl = ((Uri)urlList[0]);
                }

                // An address that is not in the list (for example one restored from XML) is
                // returned as is and the list stays unchanged.
                if (urlList.Contains(recentSuccessUrl))
                {
                    urlList.Remove(recentSuccessUrl);
                    urlList.Insert(0, recentSuccessUrl);
                }
                return recentSuccessUrl;
            }
            // Only stores the value; the list is reordered on the next get.
            set { recentSuccessUrl = value; }
        }

        #endregion // Адреса

        #region Общее

        /// <summary>
        /// A new thread is created for each address attempt; Send does not join it, it only watches
        /// isWorking.
        /// </summary>
        private Thread workThread = null;
        /// <summary>
        /// Set by Send before each attempt and cleared by the worker on its exit paths, by
        /// QuietClose and by ShutDown; Send's wait loop ends when it turns false.
        /// </summary>
        private bool isWorking = false;
        /// <summary>
        /// Set by ShutDown and Dispose and never cleared, so on a cancelled instance a later Send
        /// stops waiting at once.
        /// </summary>
        private bool isCancelled = false;
        /// <summary>
        /// Set only by Dispose; Send then returns without raising any event, and the worker returns
        /// at its next stage check.
        /// </summary>
        private bool emergencyClose = false;
        private object lockflag = new object();

        /// <summary>
        /// True means the last attempt failed in a way that warrants trying the next address; false
        /// ends Send's loop.
        /// </summary>
        private bool isNeedsNextUrl = true;
        private bool isSuccess = true;

        private IProtocol protocol = null;
        private Uri currentUrl = null;
        private Exception exception = null;
        /// <summary>
        /// Result of the last attempt, handed to listeners and to the protocol in
        /// ProtocolResultEventArgs.
        /// </summary>
        private ProtocolState protocolState;

        private NetworkStatus status;

        private StringBuilder request;
        private StreamReader response;
        /// <summary>
        /// Reads the whole reply text from memory, so it stays usable after the HTTP response is
        /// closed; left just after result-code for ReadProtocolEnding.
        /// </summary>
        private XmlTextReader reader;
        private HttpWebRequest httpwebRequest = null;
        private HttpWebResponse httpwebResponse = null;
        private Stream requestStream = null;
        /// <summary>
        /// UTF-8 bytes of the request, replaced by the encrypted envelope when encryption applies;
        /// its length is what gets counted as sent traffic.
        /// </summary>
        private byte[] dataBuffer;

        /// <summary>
        /// Running totals across all instances and runs, persisted through WriteXml/ReadXml.
        /// </summary>
        private static long overallSentBytes = 0;
        private static long overallReceivedBytes = 0;

        private static Uri recentSuccessUrl = null;

        #endregion // Общее

        #endregion // Поля

        #region Служебные методы

        /// <summary>
        /// Статический конструктор: список адресов и таблица результатов.
        /// </summary>
        static HTTPConnection()
        {
            // Insertion order sets the initial try order.
            urlList.Add(URL0);
            urlList.Add(URL1);
            urlList.Add(URL2);
            // Must run here so resultTable exists before any GetResultValue call.
            InitResultTable();
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public HTTPConnection()
        {
            // Reading the property moves the remembered address to the front of the shared list;
            // Send later overwrites currentUrl for each attempt anyway.
            currentUrl = RecentSuccessUrl;
        }

        /// <summary>
        /// Деструктор класса.
        /// </summary>
        ~HTTPConnection()
        {
            // The finalizer goes through Dispose, which sets emergencyClose and closes the request
            // and response objects.
            Dispose();
        }

        #endregion

        #region Соединение

        /// <summary>
        /// Посылает на сервер протокольное сообщение и разбирает ответ
        /// Отмечу, что в одном экземпляре класса не может выполняться два
        /// одновременных обращения к серверу. Для этого используются разные
        /// экзмепляры класса HTTPConnection. Благодаря этому приходится
        /// явным образом передавать объект IProtocol в конструкторы, так как
        /// иначе, останется цикл.
        /// </summary>
        public void Send(IProtocol protocol)
        {
            #region Отправка

            int urlListItem;

            // Set through the property before the first attempt; the worker then moves status
            // through Prepare, Send, Receive and Parse.
            Status = NetworkStatus.WormUp;
            this.protocol = protocol;

            // Tries each address in current list order and stops at the first attempt that does
            // not ask for the next one, or on cancellation.
            for (urlListItem = 0; urlListItem < urlList.Count; urlListItem++)
            {
                // Must be true before the thread starts, otherwise the wait loop below could exit
                // before the worker has run.
                isWorking = true;
                // Per-attempt state is reset so a failure at one address does not leak into the
                // next; isSuccess and isNeedsNextUrl are always set by the worker instead.
                protocolState = ProtocolState.OK;
                exception = null;
                currentUrl = ((Uri)HTTPConnection.urlList[urlListItem]);

                // The blocking HTTP calls run off the calling thread so it can keep pumping UI
                // messages.
                workThread = new Thread(new ThreadStart(ProcessWorker));
                workThread.Start();

                // Ждем, пока идет обработка
                while (isWorking && !isCancelled)
                {
                    // Polls every 100 ms and lets Windows Forms process pending messages, which
                    // keeps the UI responsive and lets a Cancel button reach ShutDown.
                    Thread.Sleep(100);
                    System.Windows.Forms.Application.DoEvents();
                }


                // After Dispose the method leaves at once: no Complete, no listeners, no
                // HandleResult.
                if (emergencyClose)
                {
                    return;
                }

                // Если успех или отмена - кнец
                if (!isNeedsNextUrl || isCancelled)
                {
                    break;
                }
            }

            // Checked again after the loop; this branch also sets Cancel but returns before any
            // notification.
            if (emergencyClose)
            {
                protocolState = ProtocolState.Cancel;
                return;
            }
            else if (isCancelled)
            {
                // Cancelled runs still fall through to the notifications below with the Cancel
                // state.
                protocolState = ProtocolState.Cancel;
            }
            
            // Если данные пересылаются - плохо, переходим к следующему оборудованию
            else if (isNeedsNextUrl)
            {
                // Every address failed: the remembered one is moved to the end. With [A,B,C] and
                // recent A, the getter keeps [A,B,C], Remove gives [B,C], Add gives [B,C,A].
                urlList.Remove(RecentSuccessUrl);
                urlList.Add(RecentSuccessUrl);
            }
                
            // Если все нормально - запоминаем рабочий url
            else if (isSuccess)
            {
                // The address that answered becomes the remembered one; the list is reordered on
                // the next read of RecentSuccessUrl.
                RecentSuccessUrl = currentUrl;
                status = NetworkStatus.Finish;
            }

            #endregion

            #region Оповещение слушателей

            // Raised first, on success and on failure alike; Complete has this instance as sender.
            if (Complete != null)
            {
                Complete(this, EventArgs.Empty);
            }

            // reader is null when no reply was parsed; OpResultCode is the last code stored by the
            // worker, -1 if this instance never parsed one.
            ProtocolResultEventArgs e =
                new ProtocolResultEventArgs(protocolState, exception, reader, 
                                            OpResultCode);

            if (ProtocolListener != null)
            {
                // Static listeners see every result of every instance, with a null sender.
                ProtocolListener(null, e);
            }

            // A listener that took over the result also skips ReadProtocolEnding, so balance and
            // status flags are not updated from this reply.
            if (e.Handled)
            {
                return;
            }

            // Если объект транспортного протокола известен, то просим его
            // обработать результат.
            protocol.HandleResult(e);

            // final part
            ReadProtocolEnding(reader);

            #endregion
        }

        /// <summary>
        /// The flag is not reset afterwards, so it also governs later Send(IProtocol) calls on this
        /// instance. With false, no result code is read and resultCode is forced to 0, so the retry
        /// on code 300 never happens.
        /// </summary>
        public void Send(IProtocol proto, bool handleResultCode)
        {
            this.readProtoResultCode = handleResultCode;
            Send(proto);
        }

        /// <summary>
        /// Обработчик отсылки URL запроса серверу. Отсылает протокольное 
        /// сообщение, анализирует состояние и сохраняет результаты.
        /// </summary>
        private void ProcessWorker()
        {
            #region Работа с URL

            // A failure to build the request is not a network problem, so the catch below ends the
            // whole Send loop with BadRequest instead of trying other addresses.
            status = NetworkStatus.Prepare;

            try
            {
                request = protocol.CreateRequest();
                Debug.WriteLine("[REQUEST]", "NET");
                // The password value is masked in the debug log: the pattern keeps the opening tag
                // ($1) and replaces the text up to the next '<', so <extra
                // name="password">abc</extra> is logged as <extra name="password">***</extra>.
                Debug.WriteLine(Regex.Replace(request.ToString(),
                    @"(<extra name=""password"">)[^<]*", "$1***"), "NET");
            }
            catch (Exception e)
            {
                exception = e;
                protocolState = ProtocolState.BadRequest;
                isSuccess = false;
                isNeedsNextUrl = false;
                isWorking = false;
                return;
            }

            dataBuffer = Encoding.UTF8.GetBytes(request.ToString());
            // Registration requests from a User protocol go out as plain XML; every other request
            // is wrapped.
            if (USE_ENCRYPT)
            {
                if (!(protocol is IXTADOR.Basics.User) ||
                    ((IXTADOR.Basics.User)protocol).reqType != 
                        IXTADOR.Basics.User.RequestType.Register)
                {
                    // Envelope layout: a fixed literal prefix, the user login, a newline, then the
                    // base64 ciphertext of the UTF-8 request.
                    StringBuilder sb = new StringBuilder();
                    sb.Append("qiwi").Append(Global.User.Login).
                        Append('\n').Append(Encrypt(dataBuffer));
                    dataBuffer = Encoding.UTF8.GetBytes(sb.ToString());
                }
            }

            // Создаём объект для работы с HTTP протоколом
            httpwebRequest = (HttpWebRequest)WebRequest.Create(currentUrl);

            // The body is POSTed with a form content type; the 30000 ms timeout applies to
            // GetRequestStream and GetResponse.
            httpwebRequest.Method = "POST";
            httpwebRequest.ContentType = "application/x-www-form-urlencoded";
            httpwebRequest.Timeout = HTTP_REQUEST_TIMEOUT;
            httpwebRequest.AllowWriteStreamBuffering = true;

            #endregion

            #region Отправка запроса

            // Between stages the worker checks emergencyClose and returns without touching the
            // flags, since Send has already given up on this run.
            status = NetworkStatus.Send;

            if (emergencyClose)
            {
                return;
            }

            try
            {
                // Closing the stream completes the upload of the buffered body.
                requestStream = httpwebRequest.GetRequestStream();
                requestStream.Write(dataBuffer, 0, dataBuffer.Length);
                requestStream.Close();
            }
            catch (WebException ex)
            {
                // WebExceptions here are transport problems, so the next address is tried.
                // RequestCanceled is what a blocked call throws after QuietClose aborts the
                // request, and it is reported as Cancel.
                Global.Log(this, ex, "NetworkStatus.Send");
                isNeedsNextUrl = true;
                
                exception = ex;

                if (ex.Status == WebExceptionStatus.RequestCanceled)
                {
                    protocolState = ProtocolState.Cancel;
                }
                else
                {
                    protocolState = ProtocolState.SendError;
                }

                Close();
                isSuccess = false;
                isWorking = false;
                return;
            }
            catch (Exception ex)
            {
                Global.Log(this, ex, "NetworkStatus.Send");
                // Non-network exceptions stop the address loop, since another address is not
                // expected to help.
                isNeedsNextUrl = false;
                protocolState = ProtocolState.SendError;

                exception = ex;

                Close();
                isSuccess = false;
                isWorking = false;
                return;
            }
            // Counts only the body bytes, not HTTP headers; the setter raises TrafficChanged on
            // this worker thread.
            OverallSentBytes += dataBuffer.Length;

            #endregion // Отправка запроса

            #region Получение ответа

            status = NetworkStatus.Receive;

            if (emergencyClose)
            {
                return;
            }

            try
            {
                // GetResponse throws WebException for non-success HTTP status codes as well, so
                // those also lead to the next address.
                httpwebResponse = (HttpWebResponse)httpwebRequest.GetResponse();
                response = new StreamReader(httpwebResponse.GetResponseStream());
            }
            catch (WebException ex)
            {
                Global.Log(this, ex, "NetworkStatus.Send");
                isNeedsNextUrl = true;
                
                exception = ex;

                if (ex.Status == WebExceptionStatus.RequestCanceled)
                {
                    protocolState = ProtocolState.Cancel;
                }
                else
                {
                    protocolState = ProtocolState.ReceiveError;
                }

                Close();
                isSuccess = false;
                isWorking = false;
                return;
            }
            catch (Exception ex)
            {
                Global.Log(this, ex, "NetworkStatus.Send");
                isNeedsNextUrl = false;

                exception = ex;

                protocolState = ProtocolState.ReceiveError;

                Close();
                isSuccess = false;
                isWorking = false;
                return;
            }

            #endregion // Получение ответа

            #region Разбор полученного

            // Отдаем результат протоколу для дальнейшей обработки
            
            status = NetworkStatus.Parse;

            if (emergencyClose)
            {
                return;
            }

            try
            {
                // The whole body is read into a string so it can be both logged and parsed after
                // the connection is closed.
                string source = response.ReadToEnd();
                Debug.WriteLine("[RESPONSE]", "NET");
                Debug.WriteLine(source, "NET");
                // Whitespace nodes are dropped so ReadProtocolResultCode's two Read calls land on
                // elements.
                reader = new XmlTextReader(new StringReader(source));
                reader.WhitespaceHandling = WhitespaceHandling.None;

                // Adds the string's character count, not its UTF-8 byte count, so non-ASCII
                // replies are counted as fewer units than bytes received.
                OverallReceivedBytes += source.Length;

                if (readProtoResultCode)
                {
                    // A result code of -1 is treated as an unreadable reply and the next address
                    // is tried.
                    resultCode = ReadProtocolResultCode(reader);
                    if (resultCode == -1)
                    {
                        protocolState = ProtocolState.BadReadResponse;
                        isNeedsNextUrl = true;
                        Close();
                        isSuccess = false;
                        isWorking = false;

                        return;
                    }
                    else if (resultCode == 300)
                    {
                        isNeedsNextUrl = true;
                        exception = null;
                        Close();
                        isSuccess = false;
                        isWorking = false;
                        return;
                    }
                }
                else
                {
                    resultCode = 0;
                }

                // Если все нормально, то разбираем протокол дальше
                // Разбор протокола выполняется в Send(); когда считывается
                // конец принятого сообщения.
            }
            catch (Exception ex)
            {
                // Tries to read whatever of the body is still unread for the log; a failure of
                // that read is ignored and nothing is logged when it yields null.
                string source = null;
                try
                {
                    source = response.ReadToEnd();
                }
                catch
                {
                   
                }
                if (source != null)
                {
                    Global.Log(this, ex, "Ошибка при анализе ответа от сервера." +
                        "\n[" + source + "]");
                }
                isNeedsNextUrl = true;

                protocolState = ProtocolState.BadReadResponse;

                exception = ex;
                
                isSuccess = false;
                isWorking = false;
                return;
            }
            finally
            {
                // Runs on every exit from the try, including the early returns inside it, so the
                // HTTP response is always closed and status ends as CloseConnection.
                Close();
            }

            #endregion // Разбор полученного

            // Only this path leaves isSuccess true and isNeedsNextUrl false, which ends Send's
            // loop and makes the address the remembered one.
            isSuccess = true;
            isNeedsNextUrl = false;
            isWorking = false;
        }

        /// <summary>
        /// Encrypts with TripleDES in ECB mode using the current user's key. Input is padded to a
        /// multiple of 8 with spaces and each 8-byte block goes through TransformBlock separately,
        /// which never adds PKCS7 padding, so the output has the padded length. Example: 13 bytes
        /// become 16, giving 16 ciphertext bytes and a 24-character base64 string.
        /// </summary>
        public string Encrypt(byte[] request)
        {
            // Инициализируем провайдер криптографии TripleDES - симметричный
            // алгоритм шифрования.
            TripleDESCryptoServiceProvider algorithm = 
                new TripleDESCryptoServiceProvider();

            // Initialize the creation of the encryption object by passing
            // it the key and also setting the Mode and Padding properties.
            algorithm.Key = Global.User.EncryptionKey;
            // ECB encrypts each block on its own with no IV, so equal plaintext blocks give equal
            // ciphertext blocks.
            algorithm.Mode = CipherMode.ECB;
            algorithm.Padding = PaddingMode.PKCS7;

            // Создаем объект для шифрования
            ICryptoTransform encryptor = algorithm.CreateEncryptor();

            // see if we need to pad to the next 64-bit boundary
            int nBytes = request.Length;

            // Only non-multiples of 8 are padded; a 16-byte input stays 16 bytes.
            if (nBytes % 8 != 0) 
            {
                // Rounds up to the next block: 13 % 8 = 5, so 3 bytes are added and nBytes becomes
                // 16.
                nBytes += 8 - (nBytes % 8);
            }

            // create byte arrays to hold original and encrypted data
            byte[] rawBytes   = new byte[nBytes];
            // Receives the ciphertext; it has the same length as the padded input.
            byte[] hashBytes  = new byte[nBytes];

            // copy the string into rawBytes byte array
            Array.Copy(request, 0, rawBytes, 0, request.Length);
            
            // padding bytes with blanks
            for (int i = request.Length; i < nBytes; i++)
            {
                // Space characters fill the last block; the server side has to tolerate trailing
                // spaces in the decrypted text.
                rawBytes[i] = 0x20;
            }

            // transform the full byte array one block at a time
            for (int i = 0; i < nBytes; i += 8) 
            {
                // Each call encrypts exactly one 8-byte block at the same offset in the output
                // array.
                encryptor.TransformBlock(rawBytes, i, 8, hashBytes, i); 
            }

            // convert the encrypted byte array to string, base 64 encoded
            return Convert.ToBase64String(hashBytes);
        }
        #endregion // Соединение

        #region Статус текущего соединения

        /// <summary>
        /// Public setter: Send sets WormUp through it, and the worker writes the field directly
        /// from its own thread.
        /// </summary>
        public NetworkStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// Marks the closing stage, then releases the HTTP objects.
        /// </summary>
        private void Close()
        {
            status = NetworkStatus.CloseConnection;

            QuietClose();
        }

        /// <summary>
        /// Clears isWorking, so a waiting Send loop exits. Aborting the request makes a
        /// GetRequestStream or GetResponse blocked on the worker thread throw WebException with
        /// RequestCanceled. Fields are not nulled, so later calls close the same objects again.
        /// </summary>
        private void QuietClose()
        {
            isWorking = false;

            if (httpwebResponse != null)
            {
                httpwebResponse.Close();
            }

            if (httpwebRequest != null)
            {
                httpwebRequest.Abort();
            }

            if (requestStream != null)
            {
                requestStream.Close();
            }
        }

        #endregion // Статус текущего соединения

        #region Обработка ошибок

        /// <summary>
        /// Builds a dialog text from the internal state plus, for a WebException, a network
        /// sentence. Example: SendError with a Timeout exception gives the send message plus the
        /// timeout sentence under the network caption. Cancel with RequestCanceled leaves the text
        /// empty and returns null, so a cancellation shows no dialog.
        /// </summary>
        public static DialogMessage GetReason(ProtocolState error, 
            Exception exception)
        {
            string reason = string.Empty;
            string caption = MSG_CAPTION_GENERAL;

            // Анализ внутренней ошибки (работа с ответом и запросом)
            switch (error)
            {
                case ProtocolState.BadRequest:
                    reason = MSG_ERR_BADREQUEST;
                    break;

                case ProtocolState.SendError:
                    reason = MSG_ERR_SEND;
                    break;

                case ProtocolState.ReceiveError:
                    reason = MSG_ERR_RECEIVE;
                    break;

                case ProtocolState.BadReadResponse:
                    reason = MSG_ERR_READRESPONSE;
                    break;
            }

            // Частный анализ
            // Анализ сетевых ошибок, возвращённый ответ не требует анализа
            if ((exception != null) && (exception is WebException))
            {
                // Any WebException switches the caption to the network one, even when its status
                // adds no text.
                WebException w;
                w = (WebException)exception;

                switch (w.Status)
                {
                    case WebExceptionStatus.ServerProtocolViolation:
                        reason += " Неверный ответ от сервера. Повторите запрос.";
                        break;

                    case WebExceptionStatus.ConnectionClosed:
                        reason += " Соединение преждевременно закрыто. " +
                            "Повторите запрос";
                        break;

                    // Cancellation adds no sentence, so only the state's own message, if any,
                    // remains.
                    case WebExceptionStatus.RequestCanceled:
                        break;

                    case WebExceptionStatus.Timeout:
                        reason += " Сервер не ответил вовремя. " +
                            "Повторите запрос.";
                        break;
                    // Every status not listed above gets the generic network-settings hint.
                    default:
                        reason += " Проверьте настройки сети";
                        break;
                }
                caption = MSG_CAPTION_NET;
            }

            #region Список кодов ошибок HTTPWebRequest
            //
            //
            // Description:
            //    The WebExceptionStatus enumeration defines the values the 
            // Status property of the WebException class returns indicating 
            // the source of a WebException. Status property values are network
            // status codes.
            //
            //
            // Enum 	                                Description
            // -------------------------------------    -----------------------
            // ConnectionClosed 	                    The connection was closed prematurely.
            // ConnectFailure 	                        The remote service point could not be contacted at 
            //                                          the transport level.
            // KeepAliveFailure 	                    The connection was closed before the response was 
            //                                          received. KeepAliveFailure is thrown when the 
            //                                          server does not close a keep-alive connection as 
            //                                          it should under certain conditions (for example, 
            //                                          when using Microsoft Connect for Windows CE or 
            //                                          certain versions of Apache), resulting in unexpected
            //                                          WebException exceptions in the client.
            // MessageLengthLimitExceeded 	            A message was received that exceeded the specified 
            //                                          limit when sending a request or receiving a response
            //                                          from the server.
            // NameResolutionFailure 	                The name resolver service could not resolve the host name.
            // Pending 	Internal use only.
            // PipelineFailure 	                        The request was a piplined request and the connection
            //                                          was closed before the response was received.
            // ProtocolError 	                        The response received from the server was complete 
            //                                          but indicated a protocol-level error. For example, 
            //                                          an HTTP protocol error such as 401 Access Denied would 
            //                                          use this status.
            // ProxyNameResolutionFailure 	            The name resolver service could not resolve the proxy 
            //                                          host name.
            // ReceiveFailure 	                        A complete response was not received from the remote 
            //                                          server.
            // RequestCanceled 	                        The request was canceled.
            // RequestProhibitedByCachePolicy 	        The cache policy prohibited the request.
            // RequestProhibitedByProxy 	            This request was not permitted by the proxy.
            // SecureChannelFailure 	                An error occurred when establishing a secure SSL
            //                                          connection with the server.
            // SendFailure 	                            A complete request could not be sent to the remote 
            //                                          server.
            // ServerProtocolViolation 	                The server response was not a valid HTTP response.
            //                                          This error often results from an HTTP failure from 
            //                                          a proxy server that returns a code other than 200 
            //                                          for OK. For more information, see the Knowledge Base 
            //                                          article 819450.
            // Success 	                                No error was encountered.
            // Timeout 	                                No response was received during the time-out period
            //                                          for a request.
            // TrustFailure 	                        A server certificate could not be validated.
            // UnknownError 	                        An exception of unknown type has occurred.
            //
            #endregion

            if (reason == string.Empty)
            {
                // Nothing to report, for example for OK or Cancel without a WebException.
                return null;
            }
            else
            {
                return new DialogMessage(reason, caption, 
                    DialogMessage.IconType.Exclamation);
            }
        }

        #endregion // Обработка ошибок

        #region Вспомогательные методы

        /// <summary>
        /// Генерирует заголовок для протокольного сообщения. При наличии объекта
        /// данного класса - нет необходимости вручную генерировать заголовки.
        /// Используется в классах наследниках.
        /// </summary>
        public static StringBuilder GetProtocolHeader(User user, int requestType)
        {
            // Opens the request document but does not close <request>; the caller appends its own
            // elements and the closing tag. Values are appended verbatim.
            StringBuilder request = new StringBuilder();

            // 2.3.6. Описание общих реквизитов транспортного протокола
            // Формирование заголовка
            request.Append(@"<?xml version=""1.0"" encoding=""utf-8""?>");
            request.Append(@"<request>");
            request.Append(@"<request-type>" + requestType.ToString() + "</request-type>");

            // Registration requests carry no login or password, since the user has none yet.
            if (requestType != (int)User.RequestType.Register)
            {
                request.Append(@"<terminal-id>" + user.Login + @"</terminal-id>");
                // This element's format is the one the debug-log pattern in ProcessWorker masks.
                request.Append(@"<extra name=""password"">" + user.Password + @"</extra>");
            }
            request.Append(@"<extra name=""client-software"">" + Global.FullVersion + @"</extra>");
            request.Append(@"<extra name=""imei"">" + Device.IMEI + @"</extra>");

            return request;
        }

        /// <summary>
        /// Считывает "хвостовой" параметр сообщения: баланс и статус ЛК
        /// </summary>
        public static void ReadProtocolEnding(XmlReader reader)
        {
            // Null when no reply was parsed; nothing is read then.
            if (reader == null)
            {
                return;
            }

            // Continues from the reader's current position, normally just past result-code, and
            // picks the bal, lk-status and rang elements up to </response>.
            while (reader.Read())
            {
                // Анализируем ответ
                if ((reader.Name == "bal") &&
                    (reader.NodeType == XmlNodeType.Element))
                {
                    Global.User.Balance = Money.Parse(reader.ReadString());
                }
                if ((reader.Name == "lk-status") &&
                    (reader.NodeType == XmlNodeType.Element))
                {
                    // Each character is a flag, with '1' meaning set: the first for new messages,
                    // the second for unpaid bills.
                    string readlkStatus = reader.ReadString();
                    // A string shorter than two characters throws and is ignored; with "1" the
                    // message flag is already set to true and the bill flag keeps its value.
                    try
                    {
                        UserMessages.NewMessageExist = (readlkStatus[0] == '1');
                        BillList.NewUnpayedBillsExist = (readlkStatus[1] == '1');
                    }
                    catch
                    {
                    }
                }
                if ((reader.Name == "rang") &&
                    (reader.NodeType == XmlNodeType.Element))
                {
                    Global.User.Rang = reader.ReadString(); ;
                }
                // Stops at the closing response tag; without one the reader runs to the end of the
                // document.
                if ((reader.Name == "response") && 
                    (reader.NodeType == XmlNodeType.EndElement))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Считывает код результата для данного протокола.
        /// </summary>
        public static int ReadProtocolResultCode(XmlTextReader reader)
        {
            // Expects result-code to be the second node: the first Read lands on the root element,
            // the second on its first child. Anything else there, such as an XML declaration
            // taking the first node, or unparsable text, yields 0. ReadString leaves the reader at
            // the result-code end tag for ReadProtocolEnding.
            int resultCode = 0;
            reader.Read();
            reader.Read();
            if ((reader.Name == "result-code") && 
                (reader.NodeType == XmlNodeType.Element))
            {
                try
                {
                    resultCode = Int32.Parse(reader.ReadString());
                }
                catch
                {
                }
            }
            return resultCode;
        }

        #endregion // Вспомогательные методы

        #region Отчёт о трафике

        /// <summary>
        /// Получает обший объем исходящего трафика.
        /// </summary>
        public static long OverallSentBytes
        {
            get { return overallSentBytes; }
            // Raises TrafficChanged only on an actual change, with a null sender, and from
            // whichever thread made the change (the worker thread during Send).
            set
            {
                if (overallSentBytes != value)
                {
                    overallSentBytes = value;

                    // Оповещение слушателей.
                    if (TrafficChanged != null)
                    {
                        TrafficChanged(null, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Получает обший объем входящего трафика.
        /// </summary>
        public static long OverallReceivedBytes
        {
            get { return overallReceivedBytes; }
            set 
            {
                if (overallReceivedBytes != value)
                {
                    overallReceivedBytes = value;

                    // Оповещение слушателей.
                    if (TrafficChanged != null)
                    {
                        TrafficChanged(null, EventArgs.Empty);
                    }
                }
            }
        }

        #endregion // Отчёт о трафике

        #region Получение описания результата

        /// <summary>
        /// Maps server result codes to display texts; codes are sparse, so missing ones fall back
        /// to their number in GetResultValue.
        /// </summary>
        private static void InitResultTable()
        {
            resultTable = new Hashtable();

            resultTable.Add(  0, "OK");
            resultTable.Add(  1, "Провайдер временно недоступен");
            resultTable.Add(  2, "Превышено число попыток");
            resultTable.Add(  3, "Техническая ошибка, нельзя отправить запрос провайдеру");
            resultTable.Add(  4, "Неверный формат счета/телефона");
            resultTable.Add(  5, "Номер не принадлежит оператору");
            resultTable.Add(  6, "Прием платежа запрещен, обратитесь в банк");
            resultTable.Add(  7, "Прием платежа запрещен, обратитесь к оператору");
            resultTable.Add(  8, "Прием платежа запрещен по техническим причинам");
            resultTable.Add(  9, "Timeout от провайдера");
            resultTable.Add( 10, "Дублирование платежа");
            resultTable.Add( 12, "Платеж не подтвержен клиентом");
            resultTable.Add( 13, "Сервер занят, повторите запрос");
            resultTable.Add( 14, "Ошибка шифрования");
            resultTable.Add( 71, "Домашний оператор не может принять платеж");
            resultTable.Add( 72, "ЛС платежной системы не доступен");
            resultTable.Add( 73, "Домашний оператор не доступен");
            resultTable.Add( 74, "ПЦ не может принимать платежи");
            resultTable.Add( 75, "Провайдер не идентифицировал ПЦ");
            resultTable.Add( 76, "Платеж запрещен провайдером");
            resultTable.Add( 77, "Прием платежа запрещен провайдером");
            resultTable.Add( 78, "Провайдер не может провести платеж");
            resultTable.Add( 79, "Счет абонента не активен");
            resultTable.Add( 83, "В настоящее время прием платежа невозможен");
            resultTable.Add( 84, "Номер телефона вне емкости провайдера");
            resultTable.Add(130, "Работа с данным провайдером не реализована");
            resultTable.Add(133, "Нет прав на прием платежей");
            resultTable.Add(140, "Прием платежа невозможен из-за технического "+
                                 "сбоя. Повторите позже");
            resultTable.Add(141, "Ошибка при отправке платежа в МТС");
            resultTable.Add(150, "Ошибка авторизации");
            resultTable.Add(155, "Прием платежа для данного провайдера запрещен");
            resultTable.Add(201, "Слишком много запросов с терминала, подождите");
            resultTable.Add(202, "Ошибка данных запроса");
            resultTable.Add(203, "Транзакция не найдена в базе данных");
            resultTable.Add(209, "Ошибка авторизации");
            resultTable.Add(210, "Нет такой транзакции в базе");
            resultTable.Add(215, "Транзакция с таким номером уже есть в базе");
            resultTable.Add(216, "Ошибка при сохранении транзакции на сервере");
            resultTable.Add(220, "Недостаток средств");
            resultTable.Add(230, "Ошибка при отправке запроса в МегаФон");
            resultTable.Add(236, "Договор с БиЛайн не зарегистрирован");
            resultTable.Add(240, "Не проведена");
            resultTable.Add(241, "Сумма слишком мала");
            resultTable.Add(242, "Сумма слишком велика");
            resultTable.Add(243, "Невозможно проверить состояние счета");
            resultTable.Add(245, "Неверный тип терминала");
            resultTable.Add(246, "Неверный код подтверждения");
            resultTable.Add(252, "Неверный терминал, переустановите программу, пожалуйста!");
            resultTable.Add(270, "Ошибка от провайдера");
            resultTable.Add(271, "Ошибка в ответе провайдера");
            resultTable.Add(272, "Временно нет связи с провайдером");
            resultTable.Add(274, "Сумма платежа должна быть целым числом");
            resultTable.Add(275, "Некорректная сумма платежа");
            resultTable.Add(296, "Неверный номер владельца");
            resultTable.Add(298, "Пользователя не существует в системе");
            resultTable.Add(299, "Пользователь с таким номером уже зарегистрирован");
            resultTable.Add(300, "Другая (неизвестная) ошибка провайдера");
            resultTable.Add(301, "Плохой код подтверждения");
            resultTable.Add(302, "Плохой пароль");
            resultTable.Add(303, "Неверный номер телефона");
            resultTable.Add(304, "Неверный номер карты");
            resultTable.Add(305, "Пользователь с другим номером карты зарегистрирован");
            resultTable.Add(306, "Неправильный код дилера");
            resultTable.Add(307, "Неправильный код точки приема");
            resultTable.Add(308, "Неправильный код оператора");
            resultTable.Add(309, "Неправильный формат кода сессии");
            resultTable.Add(310, "Неправильная ЭЦП");
            resultTable.Add(311, "Неправильный формат документа");
            resultTable.Add(312, "Сессия с таким номером не существует");
            resultTable.Add(313, "Запрос сделан с другого IP");
            resultTable.Add(314, "Не прошел CyberCheck (списание средств со счета дилера)");
            resultTable.Add(315, "Не было запроса из банка на создание агента");
            resultTable.Add(316, "Блокировка на 24 часа");
            resultTable.Add(317, "SMS с PIN-кодом уже было отослано");
            resultTable.Add(318, "Пользователь с таким номером не зарегистрирован");
            resultTable.Add(319, "Нет прав у агента");
            resultTable.Add(330, "Ошибка шифрования (неверный пароль)");
            resultTable.Add(331, "Нет задолжности за ЖКУ");
            resultTable.Add(332, "Пользователь отменил звонком");
            resultTable.Add(333, "Пользователь не ответил на звонок");
            resultTable.Add(334, "Не найден PIN");
            resultTable.Add(335, "Нельзя без PIN-кода заходить в кабинет");
            resultTable.Add(336, "PIN выслан");
            resultTable.Add(337, "Плохой PIN (4 и более цифры)");
            resultTable.Add(338, "ЛК отключен");
            resultTable.Add(339, "Не пройден IP-фильтр");
            resultTable.Add(340, "Не подтвердили платежом из PRIRILIA");
            resultTable.Add(341, "Отменено СБ");
        }

        /// <summary>
        /// Unknown codes come back as their decimal text; 11 is absent from the table and returns
        /// "11".
        /// </summary>
        public static string GetResultValue(int resultCode)
        {
            object source = resultTable[resultCode];
            if (source == null)
            {
                return resultCode.ToString();
            }

            return (string)source;
        }

        #endregion

        /// <summary>
        /// Raised by Send before the static listeners, on success, failure and cancel, but not
        /// after Dispose.
        /// </summary>
        public event EventHandler Complete;

        /// <summary>
        /// sender is not used. Close aborts the current request so the worker's blocked call throws
        /// RequestCanceled; isCancelled then ends Send's wait loop and makes it report Cancel.
        /// </summary>
        public void ShutDown(object sender)
        {
            Close();

            status = NetworkStatus.Cancel;
            isWorking = false;
            isCancelled = true;
        }

        /// <summary>
        /// Static and with no setter in this class, so every request except registration is
        /// encrypted.
        /// </summary>
        private static bool USE_ENCRYPT = true;
        /// <summary>
        /// -1 until a reply has been parsed; set to 0 when result-code reading is switched off.
        /// </summary>
        private int resultCode = -1;
        public int OpResultCode
        {
            get { return resultCode; }
        }

        /// <summary>
        /// Default: result codes are read and checked.
        /// </summary>
        private bool readProtoResultCode = true;

        /// <summary>
        /// Filled once by the static constructor and only read afterwards.
        /// </summary>
        private static Hashtable resultTable;

        #region IXmlStorable Members

        /// <summary>
        /// Transport statistics are stored in transport.xml under the application settings folder.
        /// </summary>
        public string StoreFileName
        {
            get
            {
                return Global.AppSettingsPath + "\\transport.xml";
            }
        }

        /// <summary>
        /// The stored file is not encrypted.
        /// </summary>
        public bool Crypted
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return Global.DefaultXmlSchema;
        }

        /// <summary>
        /// Reads until &lt;/Transport&gt;. Counters are restored through their properties, so
        /// TrafficChanged fires; Int64.Parse and the Uri constructor throw on malformed text. The
        /// restored address is only stored, and the list is reordered on its next read.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                if ((reader.Name == "Transport") && 
                    (reader.NodeType == XmlNodeType.EndElement))
                {
                    break;
                }
                if ((reader.Name == "OverallReceivedBytes") && 
                    (reader.NodeType == XmlNodeType.Element))
                {
                    OverallReceivedBytes = Int64.Parse(reader.ReadString());
                }
                if ((reader.Name == "OverallSentBytes") && 
                    (reader.NodeType == XmlNodeType.Element))
                {
                    OverallSentBytes = Int64.Parse(reader.ReadString());
                }
                if ((reader.Name == "RecentSuccessUrl") && 
                    (reader.NodeType == XmlNodeType.Element))
                {
                    RecentSuccessUrl = new Uri(reader.ReadString());
                }
            }
        }

        /// <summary>
        /// Unlike ShutDown, also sets emergencyClose, so Send returns without any notification and
        /// status is left as it was.
        /// </summary>
        public void Dispose()
        {
            isCancelled = true;
            emergencyClose = true;
            QuietClose();
        }

        /// <summary>
        /// Element names match those ReadXml looks for. Reading RecentSuccessUrl here also moves
        /// that address to the front of the shared list, or falls back to the first address if none
        /// is remembered.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Transport");
                writer.WriteStartElement("OverallReceivedBytes");
                writer.WriteString(OverallReceivedBytes.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("OverallSentBytes");
                writer.WriteString(OverallSentBytes.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("RecentSuccessUrl");
                writer.WriteString(RecentSuccessUrl.ToString());
                writer.WriteEndElement();
            writer.WriteEndElement();
        }

        #endregion
    }
}
