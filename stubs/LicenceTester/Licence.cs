// Stand-in for the program's licence library LicenceTester (its maker's own: not available).
// This Licence always refuses: Verify returns false, there is no trial, no feature or sorting
// characteristic is enabled, no pages are allowed, and the licence counts as expired. It
// reads no key, file, setting, date or environment: nothing makes it pass, tests included.
using System;

namespace LicenceTester
{
	/// <summary>The program's licence, which this stand-in never grants.</summary>
	public class Licence
	{
		private const string Refusal = "No valid licence: the licence library is not part of this build.";

		/// <summary>Checks the licence: always false. showDialog is ignored (the caller shows Activation).</summary>
		public bool Verify(bool showDialog)
		{
			return false;
		}

		/// <summary>Why the last check failed, as a sentence for the user.</summary>
		public string LastErrorInReadableForm
		{
			get { return Refusal; }
		}

		public bool IsTrial
		{
			get { return false; }
		}

		public bool IsUnlimited
		{
			get { return false; }
		}

		public bool IsExpired
		{
			get { return true; }
		}

		/// <summary>Whether a licensed instance is running: never.</summary>
		public bool IsRunning
		{
			get { return false; }
		}

		public int RemainingTrialDays
		{
			get { return 0; }
		}

		/// <summary>End of maintenance: none (DateTime.MinValue).</summary>
		public DateTime MaintenaceUntil
		{
			get { return DateTime.MinValue; }
		}

		/// <summary>Pages the licence allows per month: none.</summary>
		public int PagesPerMonths
		{
			get { return 0; }
		}

		public string Company
		{
			get { return ""; }
		}

		public string Edition
		{
			get { return ""; }
		}

		public string SerialNumber
		{
			get { return ""; }
		}

		/// <summary>The disk serial number the licence is bound to: none.</summary>
		public string HardDiskSerialNumber
		{
			get { return ""; }
		}

		/// <summary>Whether a licensed feature is enabled: never.</summary>
		public bool IsFeatureEnabled(string feature)
		{
			return false;
		}

		/// <summary>Whether a licensed sorting characteristic (e.g. a document kind) is enabled: never.</summary>
		public bool HasSortingCharacteristic(string characteristic)
		{
			return false;
		}
	}
}
