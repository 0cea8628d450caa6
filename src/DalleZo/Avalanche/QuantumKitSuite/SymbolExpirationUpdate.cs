/*
 * Carries the name of a symbol the server reports as expired: Read wraps one string in a
 * SymbolName, and Run hands the update to the kit. Before Read, ExpiredSymbol is null.
 */
using System.IO;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// Summary description for SymbolExpirationUpdate.
	/// </summary>
    internal class SymbolExpirationUpdate : AbstractUpdate
    {
        public SymbolExpirationUpdate(QuantumKit kit)
        {
            myKit = kit;
        }

        public void Read(BinaryReader inStream)
        {
            string sn = QuantumReader.ReadString(inStream);
            myExpiredSymbol = new SymbolName(sn);
        }

        public void Run()
        {
            myKit.DispatchSymbolExpirationUpdate(this);
        }

        public SymbolName ExpiredSymbol
        {
            get { return myExpiredSymbol; }
        }

        private readonly QuantumKit myKit;
        private SymbolName myExpiredSymbol;
    }
}
