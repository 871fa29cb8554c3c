/// <summary>
/// Three help topics. HowItWorks is the default value 0.
/// </summary>
public enum HelpOption {
  HowItWorks,
  DosAndDonts,
  About
}
