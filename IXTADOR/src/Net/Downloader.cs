/*
 * Downloads one URL into the application folder, naming the file after the last segment of the
 * URL. Download runs on the calling thread: it reports itself to the progress delegate, starts an
 * asynchronous request, then polls every 100 ms with Application.DoEvents until CloseConnection
 * clears isDownloading or ShutDown sets isCancel. On network threads, ResponseCallback opens the
 * file and starts the first read; each OnReadCallback writes its block and starts the next read,
 * and a zero-length read closes everything. Errors are logged and stored in exception, which the
 * handler receives together with the cancel flag.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using IXTADOR.Core;

namespace IXTADOR.Net
{
	public class Downloader : IProgressGenerator, IDisposable
	{
		private const string PROGRESS_MSG_PREPARE = "Подготовка к загрузке...";
		private const string PROGRESS_MSG_DOWNLOADING = "Загрузка...";
		/// <summary>
		/// A 64 KiB block, reused by every read.
		/// </summary>
		private int     dataBlockSize = 0x10000;
		private Uri     uri;
		private HttpWebRequest m_req = null;
		private WebResponse    m_resp = null;
		private int     contentLength = -1;
		private byte[]  dataBuffer = null;
		private FileStream m_fs = null;
		private int     sessionBytesLength = 0;
		private bool    isCancel = false;
		private Exception exception = null;
		private string actionTitle = string.Empty;
		/// <summary>
		/// This flag is volatile because callback threads write it while the Download loop polls
		/// it.
		/// </summary>
		private volatile bool isDownloading = false;

		public Downloader()
		{
		}

		/// <summary>
		/// Downloads a file into the application folder
		/// </summary>
		/// <param name="url">url to dowanload from</param>
		/// <param name="progress">delegate that describes progress and state of downloading</param>
		/// <param name="handler">delegate tat describes result of operation</param>
		public void Download(Uri url, ProgressDelegate progress, NetworkHandler handler)
		{
			// These values are reset on each call so the same instance can download again.
			isCancel = false;
			isDownloading = true;
			exception = null;
			sessionBytesLength = 0;
			uri = url;

			try
			{
				if(progress != null)
				{
					progress(this);
				}
				
				if(ValueChanged != null)
				{
					ValueChanged(this, PROGRESS_MSG_PREPARE, 0);
				}
				m_req = (HttpWebRequest) WebRequest.Create(uri);
				m_req.BeginGetResponse(new AsyncCallback(ResponseCallback), this);
				while(isDownloading && !isCancel)
				{
					Thread.Sleep(100);
					Application.DoEvents();
				}
			}
			catch(Exception ex)
			{
				Global.Log(this, ex, "Ctor error");
				exception = ex;
			}
			// Complete fires once and its subscribers are then dropped, so a later Download needs
			// them added again. handler is called without a null check.
			if(Complete != null) Complete(this, EventArgs.Empty);
			Complete = null;
			handler(this, new NetworkResultEventArgs(isCancel, exception));
		}
		
		private void ResponseCallback(IAsyncResult res)
		{
			try
			{
				isDownloading = true;
				m_resp = m_req.EndGetResponse(res);
				dataBuffer = new byte[dataBlockSize];
				// When the server sends no length, ContentLength is -1 and the progress percentage
				// stays 0.
				contentLength = (int)m_resp.ContentLength;
				// For a URI ending in /dir/app.cab, the file is AppPath\app.cab. FileMode.Create
				// overwrites any existing file.
				m_fs = new FileStream(Path.Combine(Global.AppPath, Path.GetFileName(uri.ToString())), FileMode.Create);
				m_resp.GetResponseStream().BeginRead(dataBuffer, 0, dataBlockSize, new AsyncCallback( OnReadCallback), this);
			}
			catch(Exception ex)
			{
				Global.Log(this, ex, "Ошибка при загрузке ResponseCallback");
				exception = ex;
				CloseConnection();
			}
		}
		
		private void OnReadCallback(IAsyncResult res)
		{
			// After a cancel, the pending read is not completed and no further read is started.
			if(isCancel) return;
			try
			{
				int count = 0;
				count = m_resp.GetResponseStream().EndRead(res);
				HTTPConnection.OverallReceivedBytes += count;

				sessionBytesLength += count;
				
				if(ValueChanged != null)
				{
					// The percentage uses integer math. For example, 32768 of 131072 bytes gives
					// 3276800 / 131072 = 25.
					int p = contentLength > 0 ? sessionBytesLength*100/contentLength : 0;
					ValueChanged(this, PROGRESS_MSG_DOWNLOADING+" "+p.ToString()+"%", p);
				}
				try
				{
					m_fs.Write(dataBuffer, 0, count);
				}
				catch(ObjectDisposedException)
				{
					// The file was already closed by ShutDown or Dispose, so the download is
					// treated as cancelled.
					isCancel = true;
				}
				// A zero count marks the end of the stream.
				if(count > 0)
				{
					m_resp.GetResponseStream().BeginRead(dataBuffer, 0, dataBlockSize, new AsyncCallback( OnReadCallback), this);
				}
				else
				{
					CloseConnection();
				}
			}
			catch(Exception we)
			{
				Global.Log(this, we, "Ошибка при загрузке ReadCallback");
				exception = we;
				CloseConnection();
			}
		}

		private void CloseConnection()
		{
			if(m_resp != null)
				m_resp.Close();
			if(m_req != null)
				m_req.Abort();
			if(m_fs != null)
				m_fs.Close();
			// The flag is cleared last, so the Download loop resumes only after the file is
			// closed.
			isDownloading = false;
		}

		/// <summary>
		/// Will occur after finish of downloading
		/// </summary>
		public event EventHandler Complete;

		/// <summary>
		/// Will occur when <c>Value</c> changed
		/// </summary>
		public event ProgressHandler ValueChanged;

		/// <summary>
		/// Will occur when <c>ActionTitle</c> changed
		/// </summary>
		public event EventHandler ActionTitleChanged;

		/// <summary>
		/// Gets maimum prosress value, that is 100
		/// </summary>
		public int MaximumProgress
		{
			get {return 100;}
		}

		/// <summary>
		/// Gets millimum progress value, that is 0
		/// </summary>
		public int MinimumProgress
		{
			get {return 0;}
		}

		/// <summary>
		/// Shuts down connection
		/// </summary>
		/// <param name="sender"></param>
		public void ShutDown(object sender)
		{
			// isCancel is set before closing, so OnReadCallback ignores the read that is still
			// pending.
			isCancel = true;
			CloseConnection();
		}

		/// <summary>
		/// Gets/Sets action title
		/// </summary>
		public string ActionTitle 
		{ 
			get {return actionTitle;}
			set 
			{
				if(actionTitle != value)
				{
					actionTitle = value;
					if(ActionTitleChanged != null) ActionTitleChanged(this, EventArgs.Empty);
				}
			}
		}
		
		#region IDisposable Members

		/// <summary>
		/// Closes connection
		/// </summary>
		public void Dispose()
		{
			CloseConnection();
		}

		#endregion
	}
}
