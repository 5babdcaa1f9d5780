/*
 * Body for command 0x10, which writes a run of values. A request takes a start index and a list of
 * values and writes the start, the value count, a byte count, and then each value as UInt16. A
 * parsed body, fixed by FromBytes at 4 bytes, is stored raw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelneTro.DataSerialization;
using System.IO;

namespace WelneTro.DeviceManagerTool.LoRa.Message
{
	public class LoRaMessage10 : LoRaMessage
	{
		public override byte[] BodyToBytes()
		{
			if( MessageData.Count > 1 )
			{
				int start = ( int )MessageData[ 0 ];
                // MessageData[1] must be a List<int>; each value is cast to UInt16 when written.
                List<int> outputValue = (List<int>)MessageData[1];
				MemoryStream ms = new MemoryStream();
				WelneTro.DataSerialization.BaseParseUtility.WriteObject( ms, DeviceDataParse.ObjectToBytes( ( UInt16 )start, FieldType.UInt16, true ) );
                WelneTro.DataSerialization.BaseParseUtility.WriteObject(ms, DeviceDataParse.ObjectToBytes((UInt16)outputValue.Count, FieldType.UInt16, true));
                // Byte count of the values that follow, two bytes per value. Example: three values
                // give 6, for a body of 2 + 2 + 1 + 6 = 11 bytes.
                WelneTro.DataSerialization.BaseParseUtility.WriteObject(ms, (byte)(outputValue.Count * 2));
                foreach (int data in outputValue)
                {
                    WelneTro.DataSerialization.BaseParseUtility.WriteObject(ms, DeviceDataParse.ObjectToBytes((UInt16)data, FieldType.UInt16, true));
                }
                return ms.ToArray();
			}
			return null;
		}

		public override void BodyFromBytes( byte[] bytes )
		{
			MessageData.Add( bytes );
		}
	}
}
