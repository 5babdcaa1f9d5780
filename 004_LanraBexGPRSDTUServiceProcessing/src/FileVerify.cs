/*
 * Builds a verification record for an upgrade image. SetData takes the raw file, drops its
 * trailing 64 bytes and cuts the rest into 4 KB blocks, each with its own BlockVerify. It also
 * records a CRC16 and a sum of the program data, plus a controller type read from the trailer.
 * GetBytes then serializes those fields and blocks and puts a CRC16 of that body in front, so
 * SetData must run before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WelneTro.Communication.CheckCodeAlgorithm;
using System.IO;

namespace LanraBex.GPRSDTUService.Processing
{
	public class HttpFileVerify
	{
		private ushort m_FileCCITT;
		private ushort m_ProgramCCITT;
		private uint m_ProgramSum;
		private int m_TotalLength;
		private int m_BlockCount;
		private int m_Controller_type;
		private List<BlockVerify> m_BlockVerifys;


		public void SetData(byte[] bytes)
		{
			// The input must be at least 64 bytes long, or the array size is negative and the
			// allocation throws; exactly 64 bytes gives no data and zero blocks.
			byte[] dataArr = new byte[bytes.Length - 64];

			Array.Copy(bytes, 0, dataArr, 0, dataArr.Length);

			int blockSize = 1024 * 4;

			byte[] programData;
			UpDataBinHelper.IsEffective(bytes, out programData);

			m_ProgramCCITT = CheckCodeAlgorithmHelper.CalCRC16(programData);
			m_ProgramSum = CheckCodeAlgorithmHelper.Sum(new byte[][] { programData });
            m_TotalLength = dataArr.Length;

			m_BlockVerifys = new List<BlockVerify>();

		    byte[] bytTyp = new byte[4];
            // The controller type is the four bytes at offset 13 of the trailing 64-byte area,
            // read in the platform's byte order.
            Array.Copy(bytes,(bytes.Length - 64 + 13),bytTyp,0,bytTyp.Length);
		    m_Controller_type = BitConverter.ToInt32(bytTyp,0);

			int dataIndex = 0;

			while (dataIndex < dataArr.Length)
			{
				BlockVerify bkVer = new BlockVerify();

				// Example: 10000 data bytes give blocks at offsets 0, 4096 and 8192 with sizes
				// 4096, 4096 and 1808; only the last block can be short.
				if (dataIndex + blockSize > dataArr.Length)//不足一整块
				{
					byte[] blockData = new byte[dataArr.Length - dataIndex];
					Array.Copy(dataArr, dataIndex, blockData, 0, blockData.Length);

					bkVer.SetData(dataIndex, blockData);

					m_BlockVerifys.Add(bkVer);

					dataIndex += blockData.Length;
				}
				else
				{
					byte[] blockData = new byte[blockSize];
					Array.Copy(dataArr, dataIndex, blockData, 0, blockData.Length);

					bkVer.SetData(dataIndex, blockData);

					m_BlockVerifys.Add(bkVer);

					dataIndex += blockData.Length;
				}
			}

			m_BlockCount = m_BlockVerifys.Count;
		}

		/// <summary>
		/// The body is an 18-byte header (2-byte CRC, 4-byte sum, then three 4-byte ints) followed
		/// by 8 bytes per block, so 3 blocks give 42 bytes.
		/// </summary>
		public byte[] GetBodyData()
		{
			MemoryStream ms = new MemoryStream();

			byte[] arr = BitConverter.GetBytes(m_ProgramCCITT);
			ms.Write(arr, 0, arr.Length);

			arr = BitConverter.GetBytes(m_ProgramSum);
			ms.Write(arr, 0, arr.Length);

			arr = BitConverter.GetBytes(m_TotalLength);
			ms.Write(arr, 0, arr.Length);

			arr = BitConverter.GetBytes(m_BlockCount);
			ms.Write(arr, 0, arr.Length);

            arr = BitConverter.GetBytes(m_Controller_type);
            ms.Write(arr, 0, arr.Length);

			foreach (var item in m_BlockVerifys)
			{
				arr = item.GetBytes();

				ms.Write(arr, 0, arr.Length);
			}

			return ms.ToArray();
		}

		public byte[] GetBytes()
		{
			byte[] bodyData = GetBodyData();

            // The file CRC covers the body only; with the 2-byte CRC in front, the 3-block example
            // yields 44 bytes.
            m_FileCCITT = CheckCodeAlgorithmHelper.CalCRC16(bodyData);

			MemoryStream ms = new MemoryStream();

			byte[] arr = BitConverter.GetBytes(m_FileCCITT);

			ms.Write(arr, 0, arr.Length);

			ms.Write(bodyData, 0, bodyData.Length);

			return ms.ToArray();
		}

	}

	public class BlockVerify
	{
		private int m_offset;
		private short m_size;
		private ushort m_ccitt;

		

		public int Offset
		{
			get { return m_offset; }
			set { m_offset = value; }
		}

		public short Size
		{
			get { return m_size; }
			set { m_size = value; }
		}

		public ushort Ccitt
		{
			get { return m_ccitt; }
			set { m_ccitt = value; }
		}
		public void SetData(int startindex, byte[] bytes)
		{
			m_offset = startindex;
			m_size = (short)bytes.Length;
            m_ccitt = CheckCodeAlgorithmHelper.CalCRC16(bytes);
		}
		public byte[] GetBytes()
		{
			MemoryStream ms = new MemoryStream();

			byte[] arr = BitConverter.GetBytes(m_offset);
			ms.Write(arr, 0, arr.Length);

			arr = BitConverter.GetBytes(m_size);
			ms.Write(arr, 0, arr.Length);

			arr = BitConverter.GetBytes(m_ccitt);
			ms.Write(arr, 0, arr.Length);

			return ms.ToArray();
		}


	}
}
