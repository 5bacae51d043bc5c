/*
 * Gives the root of an event's configuration, with one property for each settings area. It covers
 * capture, green screen, effects, stickers, print layout, sharing, disclaimer, survey, guest
 * interface, export, payments, triggers, live view, AI portraits and print settings. The class
 * only aggregates these sections.
 */
namespace Helpers.Classes.EventPreferences;

public class LBConfig
{
	public LBConfig()
	{
		// Every section is created here, so a freshly built or partly deserialized config can be
		// walked down to any section without null checks. An explicit null in the data still
		// replaces a section.
		CaptureSettings = new LBCaptureSettings();
		GreenScreen = new LBGreenScreen();
		Effects = new LBEffects();
		Stickers = new LBStickers();
		PrintLayout = new LBPrintLayout();
		Sharing = new LBSharing();
		VirtualAttendent = new LBVirtualAttendent();
		Disclaimer = new LBDisclaimer();
		Survey = new LBSurvey();
		GuestUserInterface = new LBGuestUserInterface();
		RealTimeExport = new LBRealTimeExport();
		Payments = new LBPayments();
		Triggers = new LBTriggers();
		LiveView = new LBLiveView();
		AIPortraits = new LBAIPortraits();
		PrintSettings = new LBPrintSettings();
	}

	public LBCaptureSettings CaptureSettings { get; set; }
	public LBGreenScreen GreenScreen { get; set; }
	public LBEffects Effects { get; set; }
	public LBStickers Stickers { get; set; }
	public LBPrintLayout PrintLayout { get; set; }
	public LBSharing Sharing { get; set; }
	public LBVirtualAttendent VirtualAttendent { get; set; }
	public LBDisclaimer Disclaimer { get; set; }
	public LBSurvey Survey { get; set; }
	public LBGuestUserInterface GuestUserInterface { get; set; }
	public LBRealTimeExport RealTimeExport { get; set; }
	public LBPayments Payments { get; set; }
	public LBTriggers Triggers { get; set; }
	public LBLiveView LiveView { get; set; }
	public LBAIPortraits AIPortraits { get; set; }
	public LBPrintSettings PrintSettings { get; set; }
}
