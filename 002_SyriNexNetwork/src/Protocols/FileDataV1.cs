using Newtonsoft.Json;
using System;

namespace SyriNex.Network.Protocols
{
    /// <summary>
    /// Möglichkeit für Bytearray-übertragung.
    /// </summary>
    public class FileDataV1
    {
        #region Props / Events
        /// <summary>
        /// The name of the file
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The relative path (can be different to name)
        /// </summary>
        public string RelativePath { get; set; }
        /// <summary>
        /// Die Größe der Datei.
        /// </summary>
        public long Size { get; set; }
        /// <summary>
        /// Shows the progress of the file transmission.
        /// </summary>
        [JsonIgnore]
        public long TransmissionProgress => _Progress;
        /// <summary>
        /// Callback wenn es eine Veränderung beim Progress gibt.
        /// </summary>
        public event Action<FileDataV1, long> TotalProgressChanged = delegate { };
        /// <summary>
        /// Callback wenn es eine Veränderung beim Progress gibt.
        /// </summary>
        public event Action<FileDataV1, long> ProgressStepChanged = delegate { };

        /// <summary>
        /// Zusätzliche Daten die vom Client für den Server hinterlegt wurden.
        /// </summary>
        public string Reserved = "";
        /// <summary>
        /// Anything that should be associated with this object.
        /// </summary>
        public object Tag;
        /// <summary>
        /// stores the current progress.
        /// </summary>
        [JsonIgnore]
        private long _Progress;
        #endregion
        public FileDataV1() { }
        /// <summary>
        /// Erstellt ein neues FileData-Objekt.
        /// </summary>
        /// <param name="sName"></param>
        /// <param name="lSize"></param>
        public FileDataV1(string sName, string sRelativePath, long lSize, string sReserved = "")
        {
            try
            {
                this.Name = sName;
                this.RelativePath = string.IsNullOrWhiteSpace(sRelativePath) ? sName : sRelativePath;
                this.Size = lSize;
                this.Reserved = sReserved;
            }
            catch { throw; }
        }

        #region _Funcs
        /// <summary>
        /// Invokes the events and updates _Progress.
        /// </summary>
        /// <param name="lBytes"></param>
        public void AddProcess(long lBytes)
        {
            this._Progress += lBytes;
            TotalProgressChanged(this, _Progress);
            ProgressStepChanged(this, lBytes);
        }
        /// <summary>
        /// Formatiert aus den Datenwerten einen String.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"Name:{Name}{Environment.NewLine}Size:{Size}{Environment.NewLine}Reserved:{Reserved}";
        }
        #endregion
    }
}
