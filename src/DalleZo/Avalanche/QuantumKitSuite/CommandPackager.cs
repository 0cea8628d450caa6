/*
 * Frames a text command for the server as the sequence number, a zero flag, the UTF-8 byte length
 * and then the bytes, and writes it to the stream as one flushed block.
 */
using System.IO;

using DalleZo.Utility;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	internal abstract class CommandPackager
	{
		public static void SendCommand(BinaryWriter outStream, string command, int sequenceNumber)
		{
			DataSender sender = new DataSender();
			sender.Writer.Write(sequenceNumber);
			sender.Writer.Write(0);//flag
			byte[] buffer = System.Text.Encoding.UTF8.GetBytes(command);
			sender.Writer.Write(buffer.Length);
			sender.Writer.Write(buffer);
			
			outStream.Write(sender.GetContent());
			outStream.Flush();
		}
	}
}
