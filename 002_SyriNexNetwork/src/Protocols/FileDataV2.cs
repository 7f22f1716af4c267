/*
 * Describes one file in transfer: its name, relative path, size and extra fields go into the JSON
 * header, while a running byte count and two events track transfer progress locally.
 */
using Newtonsoft.Json;
using System;

namespace SyriNex.Network.Protocols
{
    public class FileDataV2
    {
        #region JSON Properties
        public string Name { get; set; }

        public string RelativePath { get; set; }

		public long Size { get; set; }

		public string Reserved = "";
		public dynamic Tag;
		#endregion

		[JsonIgnore]
		private long _Progress = 0;
		[JsonIgnore]
		public long TransmissionProgress { get { return _Progress; } }

		/// <summary>
		/// Both events start with an empty delegate, so they can be raised without a null check.
		/// </summary>
		public event Action<FileDataV2, long> TotalProgressChanged = delegate { };
		public event Action<FileDataV2, long> ProgressStepChanged = delegate { };


		public FileDataV2()
		{
		}

		public FileDataV2(string sName, string sRelativePath, long lSize, string sReserved = "")
		{
			try
			{
				Name = sName;

				//If relative path is empty, its okay we can typically guess its the same as name.
				if (string.IsNullOrWhiteSpace(sRelativePath))
				{
					RelativePath = sName;
				}
				else
				{
					RelativePath = sRelativePath;
				}

				Size = lSize;

				Reserved = sReserved;
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Adds a chunk to the running total, then raises the total first and the step second;
		/// chunks of 1,000,000 then 500,000 bytes make TotalProgressChanged see 1,000,000 then
		/// 1,500,000.
		/// </summary>
		public void AddProcess(long lBytes)
		{
			_Progress += lBytes;
			TotalProgressChanged(this, _Progress);
			ProgressStepChanged(this, lBytes);
		}

		public override string ToString()
		{
			return 
				"Name:" + Name + Environment.NewLine +
				string.Format("Size:{0}", Size) + Environment.NewLine + 
				"Reserved:" + Reserved;
		}
	}
}
