/*
 * Adds the downloaded version info to a network result. The four-argument constructor also sets
 * Message, which overrides the exception-based message.
 */
using System;
using IXTADOR.Basics;

namespace IXTADOR.Net
{
	public class UpdateResultEventArgs : NetworkResultEventArgs
	{
		private VersionInfo verInfo;

		public UpdateResultEventArgs(bool isCancel, Exception except, VersionInfo vInfo) : base(isCancel, except)
		{
			verInfo = vInfo;
		}

        public UpdateResultEventArgs(bool isCancel, Exception exc, VersionInfo vInfo, DialogMessage msg)
            : this(isCancel, exc, vInfo)
        {
            Message = msg;
        }
		
		public VersionInfo VersionInfo 
		{
			get { return verInfo; }
			set { verInfo = value; }
		}
	}
}
