/*
 * Defines three fixed sets of named choices and OSOptions, a bag of option-related settings
 * (rates, display formats, Greek multipliers, total price format, theoretical price mode and
 * historical volatility) that announces its changes through the Changed event. Each choice class
 * has a private constructor and static instances, so code compares them by reference and maps
 * stored names back to them with FromName, falling back to a default for unknown names. OSOptions
 * saves and loads every setting through one NamedValues, via GetValues and SetValues, which also
 * back copying and serialization. Its setters raise Changed only when the stored value changes,
 * and the rate and format pairs raise it only when the effective value would change. init
 * subscribes to two static events and Dispose must be called to remove those subscriptions again.
 */
using System;
using System.IO; // Stream
using System.Runtime.Serialization; // IFormatter
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.BlackScholes;
using DalleZo.Avalanche.OptionSourceAnalytics;


namespace DalleZo.Avalanche.OptionSource {
  /////////////////////////////////////////////////////////////////////////////
  public class OSOptionSelectionMode {
    /// <summary>
    /// Because the constructor is private, the only instances are the static fields below, which is
    /// why the Is... properties can test a mode with == by reference.
    /// </summary>
    private OSOptionSelectionMode(string name) {
      myName=name;
    }

    public string Name { get { return myName; } }

    /// <summary>
    /// OutOfTheMoney and Straddle count as including both calls and puts. Of the two, only
    /// OutOfTheMoney is treated as puts-first.
    /// </summary>
    public bool IsIncludeCalls { get { return this==CallsAndPuts || this==PutsAndCalls || this==CallsOnly || this==Straddle || this==OutOfTheMoney; } }
    public bool IsIncludePuts  { get { return this==CallsAndPuts || this==PutsAndCalls || this==PutsOnly || this==Straddle || this==OutOfTheMoney; } }
    /// <summary>
    /// Straddle is neither calls-first nor puts-first: it includes both calls and puts, but
    /// IsCallsFirst and IsPutsFirst are both false for it.
    /// </summary>
    public bool IsCallsFirst   { get { return this==CallsAndPuts || this==CallsOnly; } }
    public bool IsPutsFirst    { get { return this==PutsAndCalls || this==PutsOnly || this==OutOfTheMoney; } }
    public bool IsStraddle     { get { return this==Straddle; } }
    public bool IsOutOfTheMoney { get { return this==OutOfTheMoney; } }

    /// <summary>
    /// Static fields are initialised in the order they are written, so these six must stay above
    /// All, or All would be filled with nulls.
    /// </summary>
    public static readonly OSOptionSelectionMode OutOfTheMoney = new OSOptionSelectionMode("Out of the Money");
    public static readonly OSOptionSelectionMode CallsAndPuts  = new OSOptionSelectionMode("Calls and Puts");
    public static readonly OSOptionSelectionMode PutsAndCalls  = new OSOptionSelectionMode("Puts and Calls");
    public static readonly OSOptionSelectionMode CallsOnly     = new OSOptionSelectionMode("Calls Only");
    public static readonly OSOptionSelectionMode PutsOnly      = new OSOptionSelectionMode("Puts Only");
    public static readonly OSOptionSelectionMode Straddle      = new OSOptionSelectionMode("Straddle");

    /// <summary>
    /// Holds every mode, in the order a user sees them.
    /// </summary>
    public static readonly OSOptionSelectionMode [] All = {
      OutOfTheMoney,
      CallsOnly,
      PutsOnly,
      CallsAndPuts,
      PutsAndCalls,
      Straddle
    };

    /// <summary>
    /// Names are compared exactly. An unknown name maps to OutOfTheMoney.
    /// </summary>
    public static OSOptionSelectionMode FromName(string name) {
      // A null or misspelt name matches nothing and also yields OutOfTheMoney, which is also the
      // first entry in All.
      foreach (OSOptionSelectionMode x in All) if (x.Name==name) return x;
      return OutOfTheMoney;
    } // string -> OSOptionSelectionMode

    private string myName;
  } // OSOptionSelectionMode


  /////////////////////////////////////////////////////////////////////////////
  public class OSMYColumnFormat {
    /// <summary>
    /// Same pattern as OSOptionSelectionMode: only the static instances exist, so == compares
    /// identity.
    /// </summary>
    private OSMYColumnFormat(string name) {
      myName=name;
    }

    public string Name        { get { return myName; } }

    public bool IsSymbolName { get { return this==SymbolName; } }
    public bool IsMY         { get { return this==MY; } }
    public bool IsMonthYear  { get { return this==MonthYear; } }

    /// <summary>
    /// Unlike OSTotalPriceFormat, whose Default is a field, this Default is a property, but both
    /// hand out a shared instance.
    /// </summary>
    public static OSMYColumnFormat Default  { get { return SymbolName; } }

    public static readonly OSMYColumnFormat SymbolName = new OSMYColumnFormat("Symbol Name");
    public static readonly OSMYColumnFormat MY         = new OSMYColumnFormat("MY");
    public static readonly OSMYColumnFormat MonthYear  = new OSMYColumnFormat("Month Year");

    public static readonly OSMYColumnFormat [] All = {
      SymbolName,
      MY,
      MonthYear };

    public static OSMYColumnFormat FromName(string name) {
      // The match is exact and case-sensitive, so "month year" falls back to SymbolName.
      foreach (OSMYColumnFormat x in All) if (x.Name==name) return x;
      return Default;
    } // string -> OSMYColumnFormat

    /// <summary>
    /// Returning the display name lets these instances be shown or formatted directly, which
    /// OSOptionSelectionMode does not support because it keeps the inherited ToString.
    /// </summary>
    public override string ToString() {
      return myName;
    } // ToString()

    private string myName;
  } // OSMYColumnFormat


  /////////////////////////////////////////////////////////////////////////////
  public class OSTotalPriceFormat {
    private OSTotalPriceFormat(string name) {
      myName=name;
    }

    public string Name  { get { return myName; } }

    public bool IsUnderlying  { get { return this==Underlying; } }
    public bool IsOption      { get { return this==Option; } }
    public bool IsDecimal     { get { return this==Decimal; } }

    public static readonly OSTotalPriceFormat Underlying = new OSTotalPriceFormat("Underlying Futures");
    public static readonly OSTotalPriceFormat Option     = new OSTotalPriceFormat("Option");
    public static readonly OSTotalPriceFormat Decimal    = new OSTotalPriceFormat("Decimal");

    /// <summary>
    /// This must stay below Option, since a static field declared earlier would still be null when
    /// Default is initialised.
    /// </summary>
    public static readonly OSTotalPriceFormat Default    = Option;

    public static readonly OSTotalPriceFormat [] All = {
      Underlying,
      Option,
      Decimal
    };

    /// <summary>
    /// An unknown name gives Option, through Default.
    /// </summary>
    public static OSTotalPriceFormat FromName(string name) {
      foreach (OSTotalPriceFormat x in All) if (x.Name==name) return x;
      return Default;
    } // string -> OSTotalPriceFormat

    public override string ToString() {
      return myName;
    } // ToString()

    private string myName;
  } // OSTotalPriceFormat


  /////////////////////////////////////////////////////////////////////////////
  public class OSOptions: IDisposable {
    /// <summary>
    /// Field initialisers have already copied the current default rates and value display format
    /// into the user-defined fields before init subscribes.
    /// </summary>
    public OSOptions() {
      init();
    }

    public OSOptions(IFormatter formatter, Stream stream) {
      init();
      // Deserialize raises Changed, but no handler can be attached while the constructor is still
      // running.
      Deserialize(formatter, stream);
    }

    /// <summary>
    /// The copy goes through a GetValues/SetValues round trip, so handlers on other's Changed are
    /// not copied, and the new instance holds its own static subscriptions and must be disposed
    /// separately.
    /// </summary>
    public OSOptions(OSOptions other) {
      init();
      SetValues(other.GetValues());
    } // CopyCtor


    /// <summary>
    /// This is the only place the subscriptions made in init are removed.
    /// </summary>
    public void Dispose() {
      deinit();
    } // Dispose()

    /// <summary>
    /// The clone is a fresh subscribed instance that the caller owns and should dispose.
    /// </summary>
    public OSOptions Clone() {
      return new OSOptions(this);
    } // Clone()


    /// <summary>
    /// Handlers receive this instance as their only argument.
    /// </summary>
    public event OSOptionsEventHandler Changed;

    
    /// <summary>
    /// Compares the settings a user can see, including the HistVol settings.
    /// </summary>
    public bool IsEqualTo(OSOptions other) {
      // Stored user values are compared, not effective ones, so two instances that both use the
      // default rate but hold different user rates are unequal. Format objects compare by
      // reference, which works because FromName returns the shared instances.
      if (MYColumnFormat!=other.MYColumnFormat) return false;

      if (UseDefaultInterestRate!=other.UseDefaultInterestRate) return false;
      if (UserDefinedInterestRate!=other.UserDefinedInterestRate) return false;

      if (UseDefaultDividendRate!=other.UseDefaultDividendRate) return false;
      if (UserDefinedDividendRate!=other.UserDefinedDividendRate) return false;

      if (UseDefaultValueDisplayFormat!=other.UseDefaultValueDisplayFormat) return false;
      if (UserDefinedValueDisplayFormat!=other.UserDefinedValueDisplayFormat) return false;

      if (UseDefaultGreekDisplayFormat!=other.UseDefaultGreekDisplayFormat) return false;
      if (UserDefinedGreekDisplayFormat!=other.UserDefinedGreekDisplayFormat) return false;
      
      if (GammaMultiplier!=other.GammaMultiplier) return false;
      if (ThetaMultiplier!=other.ThetaMultiplier) return false;
      if (TotalPriceFormat!=other.TotalPriceFormat) return false;
      if (TheoreticalPriceMode!=other.TheoreticalPriceMode) return false;
      if (HistVolDays!=other.HistVolDays) return false;
      if (HistVolCentered!=other.HistVolCentered) return false;
      if (HistVolIncludeIncomplete!=other.HistVolIncludeIncomplete) return false;

      return true;
    } // IsEqualTo()


    public void UpdateFrom(OSOptions other) {
      // Because IsEqualTo looks at stored values, a difference in an unused user-defined value
      // still causes a full copy and a Changed.
      if (IsEqualTo(other)) return;

      // Copies every value in one go and raises a single Changed, not one per property.
      SetValues(other.GetValues());
      fireChanged();
    } // UpdateFrom()


    /// <summary>
    /// Writes one NamedValues named "OSOptions", which is the shape Deserialize casts back to.
    /// </summary>
    public void Serialize(IFormatter formatter, Stream stream) {
      NamedValues nvs=GetValues();
      formatter.Serialize(stream, nvs);
    } // Serialize()

    
    public void Deserialize(IFormatter formatter, Stream stream) {
      // The cast throws InvalidCastException if the stream holds any other type.
      NamedValues nvs=(NamedValues)formatter.Deserialize(stream);
      SetValues(nvs);
      // Raised even when the loaded values equal the previous ones.
      fireChanged();
    } // Deserialize()


    /// <summary>
    /// Each key here must match the key SetValues reads. Format objects are stored by Name and the
    /// price mode by Id, so renaming a display name stops old data from mapping back.
    /// </summary>
    public NamedValues GetValues() {
      NamedValues ret=new NamedValues("OSOptions");

      ret.Add("MYColumnFormatName",         MYColumnFormat.Name);
      ret.Add("UseDefaultInterestRate",     UseDefaultInterestRate);
      ret.Add("UserDefinedInterestRate",    UserDefinedInterestRate);
      ret.Add("UseDefaultDividendRate",     UseDefaultDividendRate);
      ret.Add("UserDefinedDividendRate",    UserDefinedDividendRate);
      ret.Add("UseDefaultValueDisplayFormat",   myUseDefaultValueDisplayFormat);
      // Enums are stored as ints so the serialized form holds plain values.
      ret.Add("UserDefinedValueDisplayFormat",  (int)myValueDisplayFormat);
      ret.Add("UseDefaultGreekDisplayFormat",   myUseDefaultGreekDisplayFormat);
      ret.Add("UserDefinedGreekDisplayFormat",  (int)myGreekDisplayFormat);
      ret.Add("GammaMultiplier",            myGammaMultiplier);
      ret.Add("ThetaMultiplier",            myThetaMultiplier);
      ret.Add("TotalPriceFormatName",       myTotalPriceFormat.Name);
      ret.Add("TheoreticalPriceMode",       myTheoreticalPriceMode.Id);
      ret.Add("HistVolDays",                myHistVolDays);
      ret.Add("HistVolCentered",            myIsHistVolCentered);
      ret.Add("HistVolIncludeIncomplete",   myHistVolIncludeIncomplete);

      return ret;
    } // GetValues()


    public void SetValues(NamedValues nvs) {
      // A null argument leaves every setting unchanged, although Deserialize still raises Changed
      // afterwards.
      if (nvs==null) return;

      // A name not found in OSMYColumnFormat.All gives the SymbolName default.
      myMYColumnFormat            =OSMYColumnFormat.FromName(nvs.GetString("MYColumnFormatName"));

      // Unlike the SafeGet calls further down, these reads supply no fallback value.
      myUseDefaultInterestRate    =nvs.GetBoolean("UseDefaultInterestRate");
      myInterestRate              =nvs.GetDouble("UserDefinedInterestRate");

      myUseDefaultDividendRate    =nvs.GetBoolean("UseDefaultDividendRate");
      myDividendRate              =nvs.GetDouble("UserDefinedDividendRate");

      myUseDefaultValueDisplayFormat    =nvs.GetBoolean("UseDefaultValueDisplayFormat");
      // C# casts any int to the enum without checking that it names a defined member.
      myValueDisplayFormat              =(ValueDisplayFormat)nvs.GetInt32("UserDefinedValueDisplayFormat");

      myUseDefaultGreekDisplayFormat    =nvs.GetBoolean("UseDefaultGreekDisplayFormat");
      myGreekDisplayFormat              =(EGreekDisplayFormat)nvs.GetInt32("UserDefinedGreekDisplayFormat");

      // GammaMultiplier may have been stored as an int or as a double, so both are accepted. Any
      // other type leaves the current value.
      object val=nvs.Get("GammaMultiplier");
      Type valType=val.GetType();
      if (valType==typeof(int))         myGammaMultiplier=(int)val;
      else if (valType==typeof(double)) myGammaMultiplier=(double)val;
      
      // ThetaMultiplier accepts only the Int32 form, unlike GammaMultiplier above.
      myThetaMultiplier           =nvs.GetInt32("ThetaMultiplier");

      myTotalPriceFormat=OSTotalPriceFormat.FromName(nvs.GetString("TotalPriceFormatName"));

      // These keys are read with fallbacks so that stored values lacking them still load: mode
      // Default, 20 days, centered true, incomplete false.
      myTheoreticalPriceMode=OSTheoreticalPriceMode.FromId(nvs.SafeGetString("TheoreticalPriceMode", OSTheoreticalPriceMode.Default.Id));
      
      myHistVolDays=nvs.SafeGetInt32("HistVolDays", 20);
      myIsHistVolCentered=nvs.SafeGetBoolean("HistVolCentered", true);
      myHistVolIncludeIncomplete=nvs.SafeGetBoolean("HistVolIncludeIncomplete", false);
    } // SetValues()

    /// <summary>
    /// Like IsEqualTo, this also compares the HistVol settings. The selection and format objects
    /// are compared by name or id.
    /// </summary>
    public bool Equals(OSOptions other) {
      // Compares the same settings as IsEqualTo but by Name or Id. It neither overrides
      // object.Equals nor takes an object, so collections and object.Equals still use reference
      // equality.
      if (myMYColumnFormat.Name!=other.MYColumnFormat.Name) return false;

      if (myUseDefaultInterestRate!=other.UseDefaultInterestRate) return false;
      if (myInterestRate!=other.UserDefinedInterestRate) return false;

      if (myUseDefaultDividendRate!=other.UseDefaultDividendRate) return false;
      if (myDividendRate!=other.UserDefinedDividendRate) return false;

      if (myUseDefaultValueDisplayFormat!=other.UseDefaultValueDisplayFormat) return false;
      if (myValueDisplayFormat!=other.UserDefinedValueDisplayFormat) return false;

      if (myUseDefaultGreekDisplayFormat!=other.UseDefaultGreekDisplayFormat) return false;
      if (myGreekDisplayFormat!=other.UserDefinedGreekDisplayFormat) return false;
      
      if (myGammaMultiplier!=other.GammaMultiplier) return false;
      if (myThetaMultiplier!=other.ThetaMultiplier) return false;
      if (myTotalPriceFormat.Name!=other.TotalPriceFormat.Name) return false;
      if (myTheoreticalPriceMode.Id!=other.TheoreticalPriceMode.Id) return false;
      // Reads other's private fields directly, which C# allows within the same class.
      if (myHistVolDays!=other.myHistVolDays) return false;
      if (myIsHistVolCentered!=other.myIsHistVolCentered) return false;
      if (myHistVolIncludeIncomplete!=other.myHistVolIncludeIncomplete) return false;

      return true;
    } // Equals()


    // -------------------------------------------------------------------------
    // US Futures/Equity Options

    public OSMYColumnFormat MYColumnFormat {
      get { return myMYColumnFormat; }
      set {
        // Assigning the instance already held returns without an event.
        if (myMYColumnFormat==value) return;

        myMYColumnFormat=value;
        fireChanged();
      }
    }
    

    // -------------------------------------------------------------------------
    // Rates

    public double InterestRate {
      // The default is read from the static template on every call, so the effective rate follows
      // later changes to the server default.
      get { return UseDefaultInterestRate ? DefaultInterestRate : UserDefinedInterestRate; }
    }


    public double UserDefinedInterestRate {
      get { return myInterestRate; }
      set {
        if (myInterestRate==value) return;

        myInterestRate=value;
        // While the default rate is in use, the user value is not the effective one, so the change
        // is not announced.
        if (!UseDefaultInterestRate) fireChanged();
      }
    }

    
    public bool UseDefaultInterestRate {
      get { return myUseDefaultInterestRate; }
      set {
        if (myUseDefaultInterestRate==value) return;

        // Example: with a default of 0.05 and a user rate of 0.05, toggling the flag fires nothing
        // because the effective rate stays 0.05.
        myUseDefaultInterestRate=value;
        // Switching between default and user-defined rate announces a change only if the two rates
        // differ.
        if (DefaultInterestRate!=UserDefinedInterestRate) fireChanged();
      }
    }


    public double DividendRate {
      get { return UseDefaultDividendRate ? DefaultDividendRate : UserDefinedDividendRate; }
    }


    public double UserDefinedDividendRate {
      get { return myDividendRate; }
      set {
        if (myDividendRate==value) return;

        myDividendRate=value;
        // As with the interest rate, a change to an unused user value stays silent.
        if (!UseDefaultDividendRate) fireChanged();
      }
    }


    public bool UseDefaultDividendRate {
      get { return myUseDefaultDividendRate; }
      set {
        if (myUseDefaultDividendRate==value) return;

        myUseDefaultDividendRate=value;
        // Fires only if the effective dividend rate actually switches to a different number.
        if (DefaultDividendRate!=UserDefinedDividendRate) fireChanged();
      }
    }


    // -------------------------------------------------------------------------
    // Value Display Format

    public ValueDisplayFormat ValueDisplayFormat {
      // Effective format, read live from FormatDefinition while the default is in use.
      get { return UseDefaultValueDisplayFormat ? DefaultValueDisplayFormat : UserDefinedValueDisplayFormat; }
    }


    public ValueDisplayFormat UserDefinedValueDisplayFormat {
      get { return myValueDisplayFormat; }
      set {
        if (myValueDisplayFormat==value) return;

        myValueDisplayFormat=value;
        // Raises Changed even when the default format is in use, unlike the other user-defined
        // setters.
        fireChanged();
      }
    }

    
    public bool UseDefaultValueDisplayFormat {
      get { return myUseDefaultValueDisplayFormat; }
      set {
        if (myUseDefaultValueDisplayFormat==value) return;

        myUseDefaultValueDisplayFormat=value;
        // Fires only when the effective value display format changes.
        if (UserDefinedValueDisplayFormat!=DefaultValueDisplayFormat) fireChanged();
      }
    }


    public EGreekDisplayFormat GreekDisplayFormat {
      get { return UseDefaultGreekDisplayFormat ? DefaultGreekDisplayFormat : UserDefinedGreekDisplayFormat; }
    }


    public EGreekDisplayFormat UserDefinedGreekDisplayFormat {
      get { return myGreekDisplayFormat; }
      set {
        if (myGreekDisplayFormat==value) return;

        myGreekDisplayFormat=value;
        // Silent while the default Greek format is the one in effect.
        if (!UseDefaultGreekDisplayFormat) fireChanged();
      }
    }

    
    public bool UseDefaultGreekDisplayFormat {
      get { return myUseDefaultGreekDisplayFormat; }
      set {
        if (myUseDefaultGreekDisplayFormat==value) return;

        myUseDefaultGreekDisplayFormat=value;
        // Same rule as the rate flags: fires only when the two formats differ.
        if (DefaultGreekDisplayFormat!=UserDefinedGreekDisplayFormat) fireChanged();
      }
    }


    // -------------------------------------------------------------------------
    // GammaMultiplier
    
    public double GammaMultiplier {
      get { return myGammaMultiplier; }
      set {
        if (myGammaMultiplier==value) return;

        myGammaMultiplier=value;
        // Compared with exact double equality, so any different value fires Changed.
        fireChanged();
      }
    } // GammaMultiplier

    /// <summary>
    /// Example: a multiplier of 50 gives log10 of about 1.699, which rounds to 2. The initial 1.0
    /// gives 0.
    /// </summary>
    public int GammaMultiplierExp {
      // This is the power of ten nearest the multiplier: 1000 gives 3, and 0.01 gives -2. Values
      // of zero or below give log results that are not finite.
      get { return (int)Math.Round(Math.Log10(GammaMultiplier)); }
    } // GammaMultiplierExp


    // -------------------------------------------------------------------------
    // ThetaMultiplier
    
    public int ThetaMultiplier {
      // Stored as an int, and SetValues reads it with GetInt32.
      get { return myThetaMultiplier; }
      set {
        if (myThetaMultiplier==value) return;

        myThetaMultiplier=value;
        fireChanged();
      }
    } // ThetaMultiplier


    // -------------------------------------------------------------------------
    // OSTotalPriceFormat
    
    public OSTotalPriceFormat TotalPriceFormat {
      get { return myTotalPriceFormat; }
      set {
        // Formats are shared instances, so this is an identity check.
        if (myTotalPriceFormat==value) return;

        myTotalPriceFormat=value;
        fireChanged();
      }
    } // TotalPriceFormat


    // -------------------------------------------------------------------------
    // OSTheoreticalPriceMode
    
    public OSTheoreticalPriceMode TheoreticalPriceMode {
      get { return myTheoreticalPriceMode; }
      set {
        if (myTheoreticalPriceMode==value) return;

        myTheoreticalPriceMode=value;
        fireChanged();
      }
    } // TheoreticalPriceMode


    // -------------------------------------------------------------------------
    // HistVol
    
    public int HistVolDays {
      // Any int is stored as given, with no range check here.
      get { return myHistVolDays; }
      set {
        if (myHistVolDays==value) return;

        myHistVolDays=value;
        fireChanged();
      }
    } // HistVolDays

    
    public bool HistVolCentered {
      get { return myIsHistVolCentered; }
      set {
        if (myIsHistVolCentered==value) return;

        myIsHistVolCentered=value;
        fireChanged();
      }
    } // HistVolCentered


    public bool HistVolIncludeIncomplete {
      get { return myHistVolIncludeIncomplete; }
      set {
        if (myHistVolIncludeIncomplete==value) return;

        myHistVolIncludeIncomplete=value;
        fireChanged();
      }
    } // HistVolIncludeIncomplete
    

    // -------------------------------------------------------------------------
    // OSOptions implementation
    private void init() {
      // Changes to the server defaults or the format definition can alter the effective values, so
      // both are forwarded as Changed.
      BlackScholesAnalyticsTemplate.DefaultRatesChangedEvent+=this.OnDefaultRatesChangedEvent;
      // FormatDefinition.Changed takes a handler with no parameters, unlike the rates event, which
      // passes a sender and EventArgs.
      FormatDefinition.Changed+=this.OnFormatDefinitionChanged;
    } // init()
    

    /// <summary>
    /// Must mirror init(). Any static subscription left in place keeps this instance alive.
    /// </summary>
    private void deinit() {
      // Both removals must name the same handler methods used in init, or the subscription
      // remains.
      BlackScholesAnalyticsTemplate.DefaultRatesChangedEvent-=this.OnDefaultRatesChangedEvent;
      FormatDefinition.Changed-=this.OnFormatDefinitionChanged;
    } // deinit()


    private void fireChanged() {
      // With no subscribers nothing is raised.
      if (Changed!=null) Changed(this);
    } // fireChanged()

    // -------------------------------
    // Default Rates comming from the Analytics Server
    
    private double DefaultInterestRate {
      // Read from the static template each time rather than cached, so it always gives the current
      // server default.
      get { return BlackScholesAnalyticsTemplate.DefaultInterestRate; }
    } // DefaultInterestRate


    private double DefaultDividendRate {
      get { return BlackScholesAnalyticsTemplate.DefaultDividendRate; }
    } // DefaultDividendRate


    private ValueDisplayFormat DefaultValueDisplayFormat {
      get { return FormatDefinition.ValueDisplayFormat; }
    } // DefaultValueDisplayFormat


    private EGreekDisplayFormat DefaultGreekDisplayFormat {
      get { return FormatDefinition.GreekDisplayFormat; }
    } // DefaultGreekDisplayFormat


    /// <summary>
    /// Forwarded even when both rates use user-defined values and the effective values are
    /// therefore unchanged.
    /// </summary>
    private void OnDefaultRatesChangedEvent(object sender, EventArgs e) {
      fireChanged();
    } // OnDefaultRatesChanged()


    /// <summary>
    /// Forwarded whether or not either default format is in use.
    /// </summary>
    private void OnFormatDefinitionChanged() {
      fireChanged();
    }
    

    // -------------------------------
    // Options User Settings

    // US Futures/Equity Options
    private OSMYColumnFormat  myMYColumnFormat = OSMYColumnFormat.Default;

    // Rates
    private double myInterestRate = BlackScholesAnalyticsTemplate.DefaultInterestRate;
    /// <summary>
    /// Because the user rate starts equal to the current default, turning off the default at first
    /// changes no effective value and fires nothing, as long as the default has not moved.
    /// </summary>
    private bool   myUseDefaultInterestRate = true;

    private double myDividendRate = BlackScholesAnalyticsTemplate.DefaultDividendRate;
    private bool   myUseDefaultDividendRate = true;

    // ValueDisplayFormat
    private ValueDisplayFormat myValueDisplayFormat = FormatDefinition.ValueDisplayFormat;
    private bool myUseDefaultValueDisplayFormat = true;
    /// <summary>
    /// Without an initialiser this starts at the enum's zero value, unlike the value display
    /// format, which copies FormatDefinition's current format.
    /// </summary>
    private EGreekDisplayFormat myGreekDisplayFormat;
    private bool myUseDefaultGreekDisplayFormat = true;
    /// <summary>
    /// 1.0 gives a GammaMultiplierExp of 0.
    /// </summary>
    private double myGammaMultiplier = 1.0;
    private int myThetaMultiplier = 1;
    
    // UnderlyingFuturesPriceFormat   
    private OSTotalPriceFormat myTotalPriceFormat = OSTotalPriceFormat.Default;

    // OSTheoreticalPriceMode
    private OSTheoreticalPriceMode myTheoreticalPriceMode=OSTheoreticalPriceMode.Default;

    // HistVol
    private int  myHistVolDays=20;
    /// <summary>
    /// These start values match the fallbacks SetValues uses for missing keys (20 days, centered
    /// true, incomplete false), so a fresh instance and one loaded from data lacking these keys
    /// agree.
    /// </summary>
    private bool myIsHistVolCentered=true;
    private bool myHistVolIncludeIncomplete;
  } // OSOptions
  /////////////////////////////////////////////////////////////////////////////
}
