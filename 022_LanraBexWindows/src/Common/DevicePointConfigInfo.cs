/*
 * Mutable holder for one device model's settings: its relation and point file paths, sub-address
 * offset, version point, write-protection command details, and restart and restore addresses. Each
 * property reads or writes its backing field directly, with no validation.
 * DevicePointConfigManager fills instances from XML, and it returns a default-constructed one for
 * a model that has no entry.
 */
namespace LanraBex.Windows.Common
{
    public class DevicePointConfigInfo
    {
        private int m_ModelId;
        /// <summary>
        /// Both file paths start as empty strings. The manager treats an empty RelationFile as "no
        /// relation file" and returns no points for it.
        /// </summary>
        private string m_RelationFile = "";
        private string m_DevicePointFile = "";
        private int m_SubAddressOffset;
        /// <summary>
        /// Starts at -1, which is also the value when the XML has no VersionPoint attribute or when
        /// a default instance is handed out for an unknown model.
        /// </summary>
        private int m_VersionPoint = -1;
        private int m_WriteProtectionAddress;
        private int m_WriteProtectionAddressCount;
        private int m_WriteProtectionCommand;
        /// <summary>
        /// Null on a default-constructed instance. The manager sets it to an empty array, or to two
        /// bytes when the attribute is present.
        /// </summary>
        private byte[] m_WriteProtectionData;
        private bool m_CanRestart;
        private int m_RestartAddress;
        private bool m_CanRestore;
        private int m_RestoreAddress;

        public int ModelId
        {
            get { return m_ModelId; }
            set { m_ModelId = value; }
        }

        public string RelationFile
        {
            get { return m_RelationFile; }
            set { m_RelationFile = value; }
        }

        public string DevicePointFile
        {
            get { return m_DevicePointFile; }
            set { m_DevicePointFile = value; }
        }
        public int SubAddressOffset
        {
            get { return m_SubAddressOffset; }
            set { m_SubAddressOffset = value; }
        }
        public int VersionPoint
        {
            get { return m_VersionPoint; }
            set { m_VersionPoint = value; }
        }

        public int WriteProtectionAddress
        {
            get { return m_WriteProtectionAddress; }
            set { m_WriteProtectionAddress = value; }
        }
        public int WriteProtectionAddressCount
        {
            get { return m_WriteProtectionAddressCount; }
            set { m_WriteProtectionAddressCount = value; }
        }
        public int WriteProtectionCommand
        {
            get { return m_WriteProtectionCommand; }
            set { m_WriteProtectionCommand = value; }
        }
        public byte[] WriteProtectionData
        {
            get { return m_WriteProtectionData; }
            set { m_WriteProtectionData = value; }
        }
        public bool CanRestart
        {
            get { return m_CanRestart; }
            set { m_CanRestart = value; }
        }
        public int RestartAddress
        {
            get { return m_RestartAddress; }
            set { m_RestartAddress = value; }
        }
        public bool CanRestore
        {
            get { return m_CanRestore; }
            set { m_CanRestore = value; }
        }
        public int RestoreAddress
        {
            get { return m_RestoreAddress; }
            set { m_RestoreAddress = value; }
        }
    }
}
