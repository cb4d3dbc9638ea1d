/*
 * Carries the outcome of a network operation: whether the user cancelled, an optional exception
 * and an optional dialog message. The Message getter returns an explicitly set message first;
 * otherwise it builds an error dialog from the exception unless there is none or the operation was
 * cancelled.
 */
using System;
using System.Windows.Forms;
using IXTADOR.Basics;

namespace IXTADOR.Net
{
	public class NetworkResultEventArgs : EventArgs
	{
		private Exception exception;
		private bool isCancel;

		/// <param name="isCancel">true - если юзер нажал отмену</param>
		/// <param name="exc">может будетьь null</param>
		public NetworkResultEventArgs(bool isCancel, Exception exc)
		{
			this.isCancel = isCancel;
			this.exception = exc;
		}


		public NetworkResultEventArgs(bool isCancel, Exception exc, DialogMessage msg) : this(isCancel, exc)
		{
			Message = msg;
		}
		
		public Exception Exception 
		{
			get 
			{ return exception; }
			set 
			{ exception = value; }
		}

		/// <summary>
		/// если пользователь нажал отмену
		/// </summary>
		public bool IsCancel
		{
			get { return isCancel; }
			set { isCancel = value; }
		}

	    private DialogMessage msg = null;

        public DialogMessage Message
        {
            get
            {
				// An explicit message always wins, even over a cancel.
				if (msg != null)
					return msg;

                if (exception == null)
                    return null;

                if (isCancel)
                    return null;

                // A new DialogMessage is built on each read, with the full exception text and
                // "Ошибка" as its caption.
                return new DialogMessage(exception.ToString(), "Ошибка");
            }

            set { msg = value; }
        }
	}
}
