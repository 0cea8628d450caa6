/*
 * Carries one change of a time zone offset. The public constructor leaves the fields empty until
 * Read fills the name and offset from the stream. Run then passes the object to the kit's
 * DispatchTimeZoneOffsetChangeUpdate, and receivers read QualifiedName and NewTimeZoneOffset from
 * it.
 */
using System;
using System.IO;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// Summary description for TimeZoneOffsetChangedUpdate.
	/// </summary>
    internal class TimeZoneOffsetChangedUpdate : AbstractUpdate
    {
        public TimeZoneOffsetChangedUpdate(QuantumKit kit)
        {
            myKit = kit;
        }

        /// <summary>
        /// Sets the name and offset directly, skipping Read.
        /// </summary>
        internal TimeZoneOffsetChangedUpdate(QuantumKit kit, string qualifiedName, TimeSpan tzo) //fake
        {
            myKit = kit;
            myQualifiedName = qualifiedName;
            myNewTZO = tzo;
        }

        public void Read(BinaryReader inStream)
        {
            myQualifiedName = QuantumReader.ReadString(inStream);
            // The stream stores the offset as a whole number of minutes; for example, 90 becomes a
            // TimeSpan of 1 h 30 min.
            myNewTZO = TimeSpan.FromMinutes(QuantumReader.ReadInt32(inStream));
        }

        public void Run()
        {
            myKit.DispatchTimeZoneOffsetChangeUpdate(this);
        }

        public string QualifiedName
        {
            get { return myQualifiedName; }
        }

        public TimeSpan NewTimeZoneOffset
        {
            get { return myNewTZO; }
        }

        private readonly QuantumKit myKit;
        private string myQualifiedName;//like d:bfx/USD/BUND.FMD
        private TimeSpan myNewTZO;
    }
}
