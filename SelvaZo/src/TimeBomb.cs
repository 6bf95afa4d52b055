using System;
using Microsoft.Win32;

namespace SelvaZo
{
	/// <summary>
	/// Tracks a seven-day trial from encoded values under a per-user registry key: sv1 holds the
	/// value from uniqueMachineName, sv3 the trial start time, and sv2 the last-use time.
	/// </summary>
	public class TimeBomb
	{
		private readonly string RegistryUtcTime = @"SOFTWARE\Microsoft\Time\" + Properties.Resources.CompanyNameShort;
		/// <summary>
		/// Days are whole days from the sv3 start time, so the trial is current while 0 &lt;=
		/// elapsed days &lt; TrialDays.
		/// </summary>
		public static int TrialDays = 7;
		private int remainingDays;
	    private TimeStatus currStatus;
		public string ErrorMessage;
		// detail of the last failed internal step
		private string lastError = "";

		public TimeBomb()
		{
			Clear();
		}

		/// <summary>
		/// Resets to EXPIRED so that a check which stops early never reports a trial left over from
		/// an earlier call.
		/// </summary>
		private void Clear()
		{
			remainingDays = 0;
            currStatus = TimeStatus.EXPIRED;
			ErrorMessage = string.Empty;
			lastError = "";
		}

		public TimeStatus GetStatus()
		{
			return currStatus;
		}

		public int GetDaysCount()
		{
			return remainingDays;
		}

		public int GetTrialDays()
		{
			return TrialDays;
		}

		//UNIX time count + 1970-1-1
		private static DateTime TimeFromSeconds(double seconds)
		{
			DateTime origin = new DateTime(1970, 01, 01, 0, 0, 0, 0);
			return origin.AddSeconds(seconds);
		}

		//UNIX time count
		private static double SecondsFromTime(DateTime time)
		{
			DateTime origin = new DateTime(1970, 01, 01, 0, 0, 0, 0);
			// Floor drops fractional seconds, so the stored text is a whole number, for example
			// 1700000000 rather than 1700000000.75.
			return Math.Floor((time - origin).TotalSeconds);
		}

		// base64 input, each byte XORed with the key, output in clear text
		private string decryptWithXOR(Object encrypted, byte k)
		{
			string enc = (string)encrypted;
			byte[] decbytes;
			string cleartext = "";

			try
			{
				decbytes = Convert.FromBase64String(enc);
				for (int i = 0; i < decbytes.Length; i++)
				{
					decbytes[i] ^= k;
				}

				// ASCII is used both ways, so only ASCII text round-trips; other characters become
				// '?' when encoded.
				cleartext = System.Text.Encoding.ASCII.GetString(decbytes);
			}
			catch (Exception ex)
			{
				Tracer.Debug(ex);
				lastError = @"Conversion failed: " + ex.Message;
				return null;
			}

			return cleartext;
		}

		/// <summary>
		/// Stored values must be decoded with the same key byte; sv1 and sv2 use 0x11 and sv3 uses
		/// 0x12.
		/// </summary>
		private Object encryptWithXOR(string cleartext, byte k)
		{
			byte[] bytes;
			string encr = "";

			try
			{
				// encrypt with some numeric key
				bytes = System.Text.Encoding.ASCII.GetBytes(cleartext);
				for (int i = 0; i < bytes.Length; i++)
				{
					bytes[i] ^= k;
				}

				// encode in base64
				encr = Convert.ToBase64String(bytes);
			}
			catch (Exception ex)
			{
				Tracer.Debug(ex);
				lastError = @"Conversion failed: " + ex.Message;
				return null;
			}

			return encr;
		}

		private bool uniqueMachineName(ref string uname)
		{
			uname = AppGeneralInfo.SGAppVersion();
			return true;
		}

		private bool checkIfClockModified(ref bool modified)
		{
			return true;
		}

		public DateTime GetLastTrialPopup()
		{
			RegistryKey registryKey;
			Object enc = null;

			// open UTC time registry key
			try
			{
				registryKey = Registry.CurrentUser.OpenSubKey(RegistryUtcTime);
				if (registryKey == null)
				{
					throw new Exception("Opening registry key failed: " + RegistryUtcTime);
				}

				Object val = registryKey.GetValue(@"sv2");

				// A missing sv2 is written now, and the current time is returned as the last popup
				// time.
				if (val == null)
				{
					SetLastTrialPopup();
					return DateTime.UtcNow;
				}

				// read last recorded UTC time from the registry key
				enc = decryptWithXOR(val, 0x11);
				if (enc == null)
				{
					throw new Exception("Decrypt of registry key failed: " + RegistryUtcTime);
				}
				double rET = Convert.ToDouble(enc);

				DateTime rTime = TimeFromSeconds(rET);
				registryKey.Close();
				return rTime;
			}
			catch (Exception ex)
			{
				Tracer.Debug(ex);
				lastError = ex.Message;
				// Any failure returns DateTime.MinValue, which callers can tell apart from a real
				// time.
				return DateTime.MinValue;
			}
		}

		public void SetLastTrialPopup()
		{
			RegistryKey registryKey;
			Object enc = null;
			double cTime;
			string ctstrp_string = "";

			// open UTC time registry key
			try
			{
				registryKey = Registry.CurrentUser.OpenSubKey(RegistryUtcTime, true);
				if (registryKey == null)
				{
					throw new Exception("Opening registry key failed: " + RegistryUtcTime);
				}

				// record current UTC of time
				cTime = SecondsFromTime(DateTime.UtcNow);

				// convert to double-to-string conversion
				ctstrp_string = Convert.ToString(cTime);

				// make encrypt with XOR
				enc = encryptWithXOR(ctstrp_string, 0x11);
				if (enc == null)
				{
					throw new Exception("Decrypt of registry key failed: " + RegistryUtcTime);
				}

				registryKey.SetValue(@"sv2", enc);

				registryKey.Close();
			}
			catch (Exception ex)
			{
				Tracer.Debug(ex);
				lastError = ex.Message;
			}
		}

		/// <summary>
		/// Overwrites sv2 with the current UTC seconds and creates the key if needed; it never
		/// touches sv1 or sv3.
		/// </summary>
		private bool setUniqueMachineName()
		{
			RegistryKey registryKey;
			Object enc = null;
			double cTime;
			string ctstrp_string = "";

			// open UTC time registry key
			try
			{
				registryKey = Registry.CurrentUser.CreateSubKey(RegistryUtcTime);
				if (registryKey == null)
				{
					lastError = "Opening registry key failed";
					return false;
				}

				// record current UTC of time
				cTime = SecondsFromTime(DateTime.UtcNow);

				// make encrypt with XOR
				ctstrp_string = Convert.ToString(cTime);
				enc = encryptWithXOR(ctstrp_string, 0x11);
				if (enc == null)
				{
					return false;
				}

				registryKey.SetValue(@"sv2", enc);

				registryKey.Close();
			}
			catch (Exception ex)
			{
				Tracer.Debug(ex);
				lastError = ex.Message;
				return false;
			}

			return true;
		}

		private bool uniqueMachineNameNotChanged(string mname)
		{
			return false;
		}

		// write data after encrypting
		private bool setUniqueMachineName(string mname)
		{
			RegistryKey registryKey;
			Object enc = null;

			// create  registry key
			try
			{
				registryKey = Registry.CurrentUser.CreateSubKey(RegistryUtcTime);
				if (registryKey == null)
				{
					lastError = "Opening registry key failed";
					return false;
				}

				// record UNIQUE MACHINE NAME
				string machineName = mname;

				// encrypt with XOR
				enc = encryptWithXOR(machineName, 0x11);
				if (enc == null)
				{
					return false;
				}

				registryKey.SetValue(@"sv1", enc);

				// record current UTC of time
				double cTime = SecondsFromTime(DateTime.UtcNow);

				// make encrypt with XOR
				string ctstrp_string = Convert.ToString(cTime);
				// sv3 uses key 0x12, unlike sv1 and sv2, and getElapsedTrialTime must decode it
				// with the same byte.
				enc = encryptWithXOR(ctstrp_string, 0x12);
				if (enc == null)
				{
					return false;
				}

				registryKey.SetValue(@"sv3", enc);
				registryKey.Close();
			}
			catch (Exception ex)
			{
				Tracer.Debug(ex);
				lastError = ex.Message;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Check if the trial registry key exists
		/// </summary>
		/// <returns></returns>
		private bool registryKeyExists()
		{
			RegistryKey registryKey;
			try
			{
				registryKey = Registry.CurrentUser.OpenSubKey(RegistryUtcTime);
				if (registryKey == null)
				{
					lastError = "Opening registry key failed";
					return false;
				}
			}
			catch (Exception ex)
			{
				Tracer.Debug(ex);
				lastError = ex.Message;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Check if the given value exists in the trial registry key
		/// </summary>
		/// <returns></returns>
		private bool checkIfVariableExists(string name)
		{
			try
			{
				RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(RegistryUtcTime);
				if (registryKey == null)
				{
					lastError = "Opening registry key failed";
					return false;
				}

				// The value is fetched only to throw when it is missing; a null value raises
				// NullReferenceException, which is caught and reported as false.
				registryKey.GetValue(name).ToString();
			}
			catch (Exception ex)
			{
				Tracer.Debug(ex);
				lastError = ex.Message;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Get the last recorded UTC time and compare it to the current UTC time
		/// the remainingDays is returned with the difference of days between following and last recorded times.
		/// </summary>
		/// <returns></returns>
		private bool getElapsedTrialTime()
		{
			RegistryKey registryKey;
			Object DecryptedData = null;

			try
			{
				registryKey = Registry.CurrentUser.OpenSubKey(RegistryUtcTime);
				if (registryKey == null)
				{
					lastError = "Opening registry key failed";
					return false;
				}

				// get last recorded UTC time
				Object obj = registryKey.GetValue(@"sv3");
				registryKey.Close();

				if (obj == null)
				{
					lastError = @"sv2 = last recorded Utc time not found!";
					return false;
				}

				// decrypt with XOR
				DecryptedData = decryptWithXOR(obj, 0x12);
				if (DecryptedData == null)
				{
					return false;
				}

				// as float/double
				double lRT = Convert.ToDouble(DecryptedData);

				DateTime localLRT = TimeFromSeconds(lRT);

				// get current UTC time
				DateTime currentUTCDate = DateTime.UtcNow;

				// difference from now
				TimeSpan spanTime = currentUTCDate - localLRT;

				// the difference in days
				remainingDays = spanTime.Days;
			}
			catch (Exception ex)
			{
				Tracer.Debug(ex);
				lastError = ex.Message;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Check and set status of trial days.
		/// </summary>
		private void checkTrialStatus()
		{
			// A negative count means the current time is before the recorded start, and that is
			// treated as expired too.
			if (remainingDays < 0 || remainingDays >= TrialDays)
			{
				currStatus = TimeStatus.EXPIRED;
				ErrorMessage = @"Trial Period Expired!";
			}
			else
			{
				currStatus = TimeStatus.TRIAL;
				ErrorMessage = @"Trial Period Accepted!!!";
			}
		}

		/// <summary>
		/// Returns false only when a step fails; an absent key returns true with EXPIRED status, so
		/// callers must check GetStatus as well.
		/// </summary>
		public bool CheckTime()
		{
			string machineName = "";

			// startup
			Clear();

			if (!registryKeyExists())
			{
				ErrorMessage = @"VM Check Failed..." + lastError + @" by VaXv11";
				currStatus = TimeStatus.EXPIRED;
				return true;
			}

			// get a unique machine name for the host
			if (!uniqueMachineName(ref machineName))
			{
				ErrorMessage = @"Retrieving unique machine name failed..." + lastError + @" by VaXv11";
				return false;
			}

			// record the unique machine name again if it changed
			if (uniqueMachineNameNotChanged(machineName))
			{
				if (!setUniqueMachineName(machineName))
				{
					ErrorMessage = @"Setting unique machine name failed..." + lastError + @" by VaXv11";
					return false;
				}
			}
			else
			{
				bool isClockModified = false;

				if (!checkIfClockModified(ref isClockModified))
				{
					ErrorMessage = "Check If Clock Modified Failed" + lastError + @" by VaXv11";
					return false;
				}

				if (isClockModified)
				{
					ErrorMessage = @"System Clock Modified. Restoring System clock back to original state.";
					currStatus = TimeStatus.CLOCKMODIFY;
					return true;
				}

				// check if it has last recorded time
				if (!getElapsedTrialTime())
				{
					ErrorMessage = @"Retrieving last UTC Failed" + lastError + @" by VaXv11";
					return false;
				}
			}

			// update/create last recorded UTC time
			if (!setUniqueMachineName())
			{
				ErrorMessage = "Update session failed..." + lastError + @" by VaXv11";
				return false;
			}

			checkTrialStatus();
			return true;
		}

		/// <summary>
		/// Starting writes sv1 and sv3 and then sv2; IsTrialStarted needs all three values to be
		/// present.
		/// </summary>
		public bool Start()
		{
			string machineName = "";

			// get a unique machine name for the host
			if (!uniqueMachineName(ref machineName))
			{
				ErrorMessage = @"Retrieving unique machine name failed..." + lastError + @" by VaXv11";
				return false;
			}

			// record unique machine name
			if (!setUniqueMachineName(machineName))
			{
				ErrorMessage = @"Writing unique machine name failed..." + lastError + @" by VaXv11";
				return false;
			}

			// update/create last recorded UTC time
			if (!setUniqueMachineName())
			{
				ErrorMessage = @"Update session failed..." + lastError + @" by VaXv11";
				return false;
			}

			return true;
		}

		public bool IsTrialStarted()
		{
			if (registryKeyExists() && checkIfVariableExists(@"sv2") && checkIfVariableExists(@"sv1") && checkIfVariableExists(@"sv3"))
			{
				return true;
			}

			return false;
		}

		public int GetRemainingTrialDays()
		{
			int remainingTrialDays = 0;

			if (!CheckTime())
			{
				Tracer.Debug(new Exception(ErrorMessage));
				return remainingTrialDays;
			}

			TimeStatus trialStatus = GetStatus();

			if (trialStatus == TimeStatus.CLOCKMODIFY)
			{
				return remainingTrialDays;
			}

			int trialAllowedDays = GetTrialDays();

			int trialDaysCount = GetDaysCount();
			// For example, with 7 allowed days and 2 elapsed, 5 days remain; an expired or
			// clock-modified status yields 0.
			remainingTrialDays = trialAllowedDays - trialDaysCount;

			if (trialStatus == TimeStatus.EXPIRED)
			{
				remainingTrialDays = 0;
			}

			return remainingTrialDays;
		}
	}
}
