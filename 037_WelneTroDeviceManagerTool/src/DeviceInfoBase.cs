/*
 * Base for device records that parse themselves from a byte array at an offset and serialize back,
 * reporting their size through Lenth.
 */
namespace WelneTro.DeviceManagerTool
{
    public abstract class DeviceInfoBase
    {

        private int m_Lenth;

        /// <summary>
        /// DeviceInfo steps its offset by this value, so a subclass must set it to the number of
        /// bytes it reads.
        /// </summary>
        public int Lenth
        {
            get { return m_Lenth; }
            protected set { m_Lenth = value; }
        }

        public abstract void SetBytes(byte[] data, int offset);

        /// <summary>
        /// 从数据开头解析
        /// </summary>
        public void SetBytes(byte[] data)
        {
            SetBytes(data, 0);
        }


        public abstract byte[] GetBytes();


    }
}
