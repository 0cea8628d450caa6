/*
 * Holds an enablement's id, description and enabled flag, all fixed at construction and exposed
 * read-only through the EnablementInfo members.
 */
namespace DalleZo.Avalanche.ESignalKitSuite
{
  using System.Runtime.InteropServices;  
  using DalleZo.Avalanche;

  public class ESignalEnablementInfo : EnablementInfo
  {
    string myID;
    string myDescription;
    bool myEnabled;

    /// <summary>
    /// The enabled flag is marshalled as a one-byte bool when this constructor is called from
    /// native code.
    /// </summary>
    public ESignalEnablementInfo(string id, string description, [MarshalAs (UnmanagedType.I1)] bool enabled)
    {
      myID = id;
      myDescription = description;
      myEnabled = enabled;
    }
    
    /// <summary>
    /// The two-argument form marks the enablement as enabled.
    /// </summary>
    public ESignalEnablementInfo(string id, string description)
    {
      myID = id;
      myDescription = description;
      myEnabled = true;
    }

    public virtual string ID
    {
      get
      {
        return myID;
      }
    }
    
    public virtual string Description
    {
      get
      {
        return myDescription;
      }
    }
    
    public virtual bool Enabled
    {
      [return: MarshalAs (UnmanagedType.I1)]
      get
      {
        return myEnabled;
      }
    }
    
    /// <summary>
    /// Reports true for every instance, whatever was passed to the constructor.
    /// </summary>
    public virtual bool RealTime
    {
      [return: MarshalAs (UnmanagedType.I1)]
      get
      {
        return true;
      }
    }
  }

}
