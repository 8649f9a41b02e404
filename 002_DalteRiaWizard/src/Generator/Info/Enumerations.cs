namespace DalteRia.Wizard.Generator.Info
{
  public enum Language
  {
    /// <summary>
    /// None is the default zero value, so an unset language is never taken as CSharp.
    /// </summary>
    None,
    CSharp,
    VBasic
  };

  public enum WSProtocolType
  {
    POCO,
    Generic
  };

  /// <summary>
  /// Defines how we should replace
  /// </summary>
  public enum ReplacingMode
  {
    /// <summary>
    /// Displays a message box each time a file will be replaced.
    /// </summary>
    AskBeforeReplace,
    /// <summary>
    /// Replace files without informing about what they do.
    /// </summary>
    ReplaceWithoutPrompt,
    /// <summary>
    /// Just avoid to replace files.
    /// </summary>
    NoReplace
  };

  public enum PocoPropertyType
  {
    AllTypeAsString,
    SpecificType,
  }

  public enum TIArchitectureType
  {
    Inheritance,
    Composition,
  };

  public enum MVCVersion
  {
    MVC2,
    MVC4,
    MVC5,
  };
  /// <summary>
  /// Values pack the major version in the high 16 bits and the minor in the low bits, so V35 is
  /// 0x30005 and V45 is 0x40005; numeric order matches release order, letting versions be compared
  /// with &lt; and &gt;.
  /// </summary>
  public enum TargetFrameworkVersion
  {
    /// <summary>
    /// Zero is the default of an uninitialized field, so an unset version reads as Unknown.
    /// </summary>
    Unknown = 0x0,
    V20 = 0x20000,
    V30 = 0x30000,
    V35 = 0x30005,
    V40 = 0x40000,
    V45 = 0x40005,
  }
  public enum GenerationTiers
  {
    /// <summary>
    /// Starts at 1 so SecondTiers is 2 and the default zero matches no named tier.
    /// </summary>
    FirstTiers = 1,
    SecondTiers,
  }

}
