using System;
using System.IO;
using DalleZo.Avalanche.Authentication;
using Xunit;

namespace Avalanche.Tests
{
	public class QuantumAuthenticationTests
	{
		// A server answer: a 4-byte big-endian length, then the body.
		private static void WriteMessage(BinaryWriter w, byte[] body)
		{
			w.Write(new byte[] { (byte)(body.Length >> 24), (byte)(body.Length >> 16), (byte)(body.Length >> 8), (byte)body.Length });
			w.Write(body);
		}

		private static byte[] EnablementsBody(int sequence, params int[] codes)
		{
			MemoryStream body = new MemoryStream();
			BinaryWriter w = new BinaryWriter(body);
			w.Write((byte)0xFF);
			w.Write(sequence);
			w.Write(codes.Length);
			foreach (int code in codes)
				w.Write(code);
			return body.ToArray();
		}

		// Scripts the server side of a sign-in: the salt, the status byte, then the given answers.
		private static QuantumAuthenticationHandler SignIn(byte status, params byte[][] answers)
		{
			MemoryStream server = new MemoryStream();
			BinaryWriter w = new BinaryWriter(server);
			WriteMessage(w, new byte[16]);
			WriteMessage(w, new byte[] { status });
			foreach (byte[] answer in answers)
				WriteMessage(w, answer);
			server.Position = 0;
			return new QuantumAuthenticationHandler("user", "secret", "session",
				new BinaryReader(server), new BinaryWriter(new MemoryStream()), null);
		}

		[Fact]
		public void EnablementCodesMapToCategories()
		{
			// A keep-alive comes first and is skipped; 808 then 807 leave four windows.
			QuantumAuthenticationHandler paid = SignIn(0,
				EnablementsBody(0xABCDEF, 1, 2), EnablementsBody(0, 779, 784, 1286, 808, 807));
			Assert.True(paid.Authenticate(true, false));
			Assert.Equal(AuthenticationResult.SUCCESSFUL, paid.AuthenticationResult);
			foreach (EnablementsCategories ec in new EnablementsCategories[] {
				EnablementsCategories.ECBaseProduct, EnablementsCategories.ECQuotesBoard, EnablementsCategories.ECQuotesGrid,
				EnablementsCategories.ECCharts, EnablementsCategories.ECOptionBoard, EnablementsCategories.ECOptionSource,
				EnablementsCategories.ECDataTable, EnablementsCategories.ECCashGrain, EnablementsCategories.ECTimeAndSales,
				EnablementsCategories.ECWMapGWSAG })
				Assert.True(paid.GetBoolEnablementFor(ec), ec.ToString());
			foreach (EnablementsCategories ec in new EnablementsCategories[] {
				EnablementsCategories.ECDDE, EnablementsCategories.ECFootprint, EnablementsCategories.ECMarketProfile,
				EnablementsCategories.ECWMapGWSEN, EnablementsCategories.ECDataExport, EnablementsCategories.ECTIStudies })
				Assert.False(paid.GetBoolEnablementFor(ec), ec.ToString());
			Assert.Equal(4, paid.GetIntEnablementFor(EnablementsCategories.ECMaxWindows));

			// No codes: nothing is paid for and one window is allowed.
			QuantumAuthenticationHandler unpaid = SignIn(0, EnablementsBody(0));
			Assert.True(unpaid.Authenticate(true, false));
			Assert.False(unpaid.GetBoolEnablementFor(EnablementsCategories.ECBaseProduct));
			Assert.Equal(1, unpaid.GetIntEnablementFor(EnablementsCategories.ECMaxWindows));

			// A refused sign-in reads no enablements and reports bad credentials.
			QuantumAuthenticationHandler refused = SignIn(1, EnablementsBody(0, 779));
			Assert.False(refused.Authenticate(true, false));
			Assert.True(refused.BadCredentials);
			Assert.Equal(AuthenticationResult.USERNAME_PASSWORD_MISMATCH, refused.AuthenticationResult);
			Assert.False(refused.GetBoolEnablementFor(EnablementsCategories.ECBaseProduct));

			// An answer out of sequence is a server problem, not a sign-in.
			QuantumAuthenticationHandler broken = SignIn(0, EnablementsBody(3, 779));
			Assert.False(broken.Authenticate(true, false));
			Assert.Equal(AuthenticationResult.CommError, broken.AuthenticationResult);
			Assert.False(broken.GetBoolEnablementFor(EnablementsCategories.ECBaseProduct));
		}
	}
}
