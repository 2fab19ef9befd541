using log4net;
using LorviVia.aspects;
using LorviVia.gui;
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace LorviVia.wibuKeyUtils
{
    /// <summary>
    /// Result of reading one box. A non-null Error marks the key as unusable, and the other fields
    /// may then be only partly filled.
    /// </summary>
    public class WibuKeyConnected
    {
        public string SerialText { get; set; }
        public int Index { get; set; }
        public string ContextData { get; set; }
        public int UserCode { get; set; }
        public string Error { get; set; }
    }

    [LoggingAspectAttribute]
    public class WibuKeyHandler
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(WibuKeyHandler));

        static WibuKeyConnected ActiveKey1 = null;
        static WibuKeyConnected ActiveKey2 = null;

        public static void ResetActiveKeys()
        {
            ActiveKey1 = null;
            ActiveKey2 = null;
        }

        /// <summary>
        /// If ActiveKey was loaded return it otherwise throw new NullReferenceException().
        /// </summary>
        /// <returns>Returns the active key if available.</returns>
        /// <exception cref="NullReferenceException"></exception>
        public static WibuKeyConnected GetActiveKey1()
            => ActiveKey1 ?? throw new NullReferenceException();

        /// <summary>
        /// If ActiveKey2 was loaded return it otherwise throw new NullReferenceException().
        /// </summary>
        /// <returns>Returns the second active key if available.</returns>
        /// <exception cref="NullReferenceException"></exception>
        public static WibuKeyConnected GetActiveKey2()
            => ActiveKey2 ?? throw new NullReferenceException();

        /// <summary>
        /// If ActiveKey was loaded return it in key, otherwise key is null.
        /// </summary>
        /// <returns>True if the active key is available.</returns>
        public static bool TryGetActiveKey1(out WibuKeyConnected key)
        {
            // Goes through HasActiveKey1 first so the throwing getter is never reached when no key
            // is loaded.
            if (HasActiveKey1())
            {
                key = GetActiveKey1();
                return true;
            }
            key = null;
            return false;
        }

        /// <summary>
        /// If ActiveKey2 was loaded return it in key, otherwise key is null.
        /// </summary>
        /// <returns>True if the second active key is available.</returns>
        public static bool TryGetActiveKey2(out WibuKeyConnected key)
        {
            if (HasActiveKey2())
            {
                key = GetActiveKey2();
                return true;
            }
            key = null;
            return false;
        }

        public static bool HasActiveKey1() => ActiveKey1 != null;

        public static bool HasActiveKey2() => ActiveKey2 != null;

        /// <summary>
        /// Loads the active keys from the connected boxes.
        /// Does not Throw an exception.
        /// </summary>
        /// <param name="nKeysToRead">Number of keys to read</param>
        /// <returns>Either null if successful or a string containing the error/warning.</returns>
        public static string Load(int nKeysToRead = 1)
        {
            // Clearing first ensures a failed read never leaves keys from an earlier load visible.
            ResetActiveKeys();
            try
            {
                WibuKeyUtil.ReadConnectedKeys(nKeysToRead, out ActiveKey1, out ActiveKey2);
            }
            catch (Exception ex)
            {
                string message = "Error loading Wibu Keys";
                log.Error(message, ex);
                return $"{message}: {ex.Message}";
            }

            string error = null;
            // A failing first key discards both keys. Because error may then be set, the second
            // key is not checked.
            if (NoKeyOrKeyHasErrors(ActiveKey1))
            {
                error = ActiveKey1?.Error;
                ResetActiveKeys();
            }

            
            // The second key is checked only when the first succeeded and more than one key was
            // requested. Only key 2 is cleared, so key 1 stays loaded while the error is returned.
            if (ShouldErrorCheckSecondKey(nKeysToRead, error) && NoKeyOrKeyHasErrors(ActiveKey2))
            {
                error = ActiveKey2?.Error;
                ActiveKey2 = null;
            }

            return error;
        }

        /// <summary>
        /// Loads the active keys from the connected boxes and compares their serials with the previously loaded ones.
        /// Does not Throw an exception.
        /// </summary>
        /// <param name="nKeysToRead">Number of keys to read</param>
        /// <returns>Either null if successful or a string containing the error/warning.</returns>
        public static string LoadAndCompareSerial(int nKeysToRead = 1)
        {
            // Serials are captured before Load because Load resets both fields.
            string serialKey1 = ActiveKey1?.SerialText;
            string serialKey2 = ActiveKey2?.SerialText;

            string error = Load(nKeysToRead);

            if (Success(error))
            {
                CompareSerial(serialKey1, ActiveKey1, 1, ref error);
                // Key 2 runs last, so if both serials changed its message replaces the one for key
                // 1.
                CompareSerial(serialKey2, ActiveKey2, 2, ref error);
            }
            return error;
        }

        private static void CompareSerial(string serialKey, WibuKeyConnected key, int keyNo, ref string error)
        {
            // A change is reported only when both a previous and a new key exist, so the first
            // load or a missing key never counts as a change.
            if (serialKey != null &&
                key != null &&
                serialKey != key.SerialText)
            {
                error = $"Key{keyNo} changed! {resources.Lang.pressReadToContinue}";
            }
        }

        private static bool Success(string error) => error is null;

        /// <summary>
        /// Checking stops once an error exists, so the first key's error is never replaced.
        /// </summary>
        private static bool ShouldErrorCheckSecondKey(int nKeysToRead, string error)
            => error == null && nKeysToRead > 1;

        /// <summary>
        /// A key object with Error set counts the same as no key.
        /// </summary>
        private static bool NoKeyOrKeyHasErrors(WibuKeyConnected key) => key is null || key.Error != null;
    }

    [LoggingAspect]
    public class WibuKeyUtil
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(WibuKeyUtil));


        // Information for Wibu Version_WIBU_CodeMeter\*
        const int cnFirmCode = 893; // Firmcode for RENNEVO property
        const int cnMCFamilyMiCS = 0; // Firmcode 893 & Family = 0 => Standard
        const int cnMiCSMaster = 0xC00000; // Master key UserCode_m_nActUserCode
        const int cnMiCSCustomer = 0xA00000; // Customer UserKey
        static int[] cnMiCSBaseValue = new int[] { 0, 0x300000, 0x500000, 0x600000, 0x900000, 0, 0xA00000, 0xC00000, 0, 0 };

        // MaCS - Master / Abo / Customer Sign - Keys
        const int cnMaCSKey = 0x500000;
        const int cnMaCSKeyMask = 0xF00000;
        const int cnMaCSBUMask = 0xF;
        const int cnMaCSGrpLvlMask = 0xF;

        // Global CM Errors
        const uint REGDB_E_CLASSNOTREG = 0x80040154;

        /// <summary>
        /// Failures are reported through Error on the result objects rather than thrown. Exceptions
        /// from the COM object itself propagate to the caller. wkConn is never null after this
        /// call.
        /// </summary>
        public static void ReadConnectedKeys(int nKeysToRead, out WibuKeyConnected wkConn, out WibuKeyConnected wkConn2)
        {
            wkConn = new WibuKeyConnected();
            wkConn2 = null; // Is null if not 2 keys are wanted

            Object objTemp = new WIBUKEYLib.Wibukey();

            // Abfrage, ob auf das COM-Objekt zugegriffen werden kann. Bei Fehler Abbruch
            if (((WIBUKEYLib.Wibukey)objTemp).LastErrorCode > 0)
            {
                wkConn.Error = "Error accessing the WIBU-Box COM Control: " + ((WIBUKEYLib.Wibukey)objTemp).LastErrorText;
                return;
            }

            // Simulationsmodus explizit aus - wird benötigt, wenn SecureLicensing installiert ist, ansonsten funktioniert der Key nicht
            ((WIBUKEYLib.Wibukey)objTemp).WkBoxSimUsed = false;

            // Suchen der ersten zur Verfügung stehenden Box
            ((WIBUKEYLib.Wibukey)objTemp).UsedSubsystem.MoveType = 1;      // 1: via MoveFirst; 3: Direkt über Index-Nr.
            ((WIBUKEYLib.Wibukey)objTemp).UsedSubsystem.MoveFirst();   // Erste vorhandene Box wählen
            ((WIBUKEYLib.Wibukey)objTemp).UsedSubsystem.Select();      // Select des COM-Objekts, kein Box-Zugriff
            // BOF after MoveFirst means the subsystem list is empty.
            if (((WIBUKEYLib.Wibukey)objTemp).UsedSubsystem.BOF)
            {   // Wenn BOF = True, dann keine weiteren WIBU-Boxen gefunden
                wkConn.Error = "No key has been connected!";
                return;
            }

            // Erste WIBU-Box aktivieren
            ((WIBUKEYLib.Wibukey)objTemp).UsedWibuBox.MoveFirst();      // Erste Box ansprechen und INI-File (CmDongle.ini) aktivieren
            if (((WIBUKEYLib.Wibukey)objTemp).LastErrorCode > 0)
            {
                wkConn.Error = "Error: " + ((WIBUKEYLib.Wibukey)objTemp).LastErrorText;
                return;
            }

            if (((WIBUKEYLib.Wibukey)objTemp).UsedWibuBox.BOF)
            {  // Wenn BOF = True, dann wurde keine WIBU-Box gefunden → Abbruch
                wkConn.Error = "No key has been connected!";
                return;
            }

            ((WIBUKEYLib.Wibukey)objTemp).UsedWibuBox.ConfigurationFlags = 1; // Lesen der Box-Informations inkl.MiCS, aber z.Zt. noch ohne FlashProduktInformation
            ((WIBUKEYLib.Wibukey)objTemp).UsedWibuBox.SetConfiguration();   // Übernahme der Leseflags
            if (((WIBUKEYLib.Wibukey)objTemp).LastErrorCode > 0)
            {
                wkConn.Error = "Error: " + ((WIBUKEYLib.Wibukey)objTemp).LastErrorText;
                return;
            }

            // Erste Box-Informationen stehen zur Verfügung → weiter mit dem ContextData
            wkConn.SerialText = ((WIBUKEYLib.Wibukey)objTemp).UsedWibuBox.SerialText;
            // Index and serial are kept to bound the entry loop to this box.
            wkConn.Index = ((WIBUKEYLib.Wibukey)objTemp).UsedWibuBox.Index;

            // Lesen des ContextData
            ((WIBUKEYLib.Wibukey)objTemp).UsedRemoteProgramming.Name = "Sample"; // Vorbelegung für Name ist CmReHost - hier eigener Name  für Attach
            ((WIBUKEYLib.Wibukey)objTemp).UsedRemoteProgramming.ModifiedContextComments = false;     // Kein Einlesen des ContextData-Comments
            ((WIBUKEYLib.Wibukey)objTemp).UsedRemoteProgramming.AttachToWibuBox(1);             // Attachen an ersten verfügbaren WIBU-Box
            if (((WIBUKEYLib.Wibukey)objTemp).LastErrorCode > 0)
            {
                wkConn.Error = "Error attach to box: " + ((WIBUKEYLib.Wibukey)objTemp).LastErrorText;
                return;
            }

            string conData = ((WIBUKEYLib.Wibukey)objTemp).UsedRemoteProgramming.ModifiedContextData; // Lesen des ContextData
            // Line breaks become spaces and NUL characters are dropped, so "A\r\nB\0" is stored as
            // "A B".
            wkConn.ContextData = conData.Replace("\r\n", " ").Replace("\0", "");
            ((WIBUKEYLib.Wibukey)objTemp).UsedBoxEntry.MoveType = 0; // Einträge vom Anfang der Box-Einträge an durchgehen

            ((WIBUKEYLib.Wibukey)objTemp).UsedBoxEntry.MoveFirst();  // Anfang der Box-Einträge
            // The loop stops as soon as the box cursor reports a different index or serial than
            // the box being read. This keeps entries of the next box out of this key.
            while ((!((WIBUKEYLib.Wibukey)objTemp).UsedBoxEntry.BOF) && (!((WIBUKEYLib.Wibukey)objTemp).UsedBoxEntry.EOF) && (((WIBUKEYLib.Wibukey)objTemp).UsedWibuBox.Index == wkConn.Index) && (((WIBUKEYLib.Wibukey)objTemp).UsedWibuBox.SerialText == wkConn.SerialText))
            { // Solange Box Einträge lesen wie der Index der jeweiligen WIBU-Box mit dem der gerade bearbeiteten übereinstimmt
                if (((WIBUKEYLib.Wibukey)objTemp).UsedBoxEntry.FirmCode == cnFirmCode)
                {
                    // UserCode is overwritten for each matching entry, so it ends up holding the
                    // last entry read, or the failing entry if the check below returns.
                    wkConn.UserCode = ((WIBUKEYLib.Wibukey)objTemp).UsedBoxEntry.UserCode;

                    // Only the box entry with Index 1 is validated. Its user code must equal
                    // cnMiCSCustomer (0xA00000) or cnMiCSMaster (0xC00000), or have 5 in the bits
                    // above bit 20. For example, 0x512345 >> 20 = 5 passes, while 0xA00001 >> 20 =
                    // 10 fails because it is not exactly 0xA00000.
                    if (((WIBUKEYLib.Wibukey)objTemp).UsedBoxEntry.Index == 1 && wkConn.UserCode != cnMiCSCustomer && wkConn.UserCode != cnMiCSMaster && (wkConn.UserCode >> 20) != 5)
                    {
                        wkConn.Error = "The first connected key is not valid!";
                        return; // ab hier sicher => wengner Berechnung = schnellere Abfrage
                    }
                }
                else
                {
                    // A single entry with a foreign firm code makes the whole key invalid, even
                    // after valid entries.
                    wkConn.Error = "The first connected key is not valid (wrong firmcode:" + ((WIBUKEYLib.Wibukey)objTemp).UsedBoxEntry.FirmCode.ToString() + ")!";
                    return;
                }

                ((WIBUKEYLib.Wibukey)objTemp).UsedBoxEntry.MoveNext();    // Nächster Eintrag der Box
            }

            // Only exactly 2 creates a second result. For any other value wkConn2 stays null, and
            // it also stays null when the first key failed earlier.
            if (nKeysToRead == 2)
            {   // Wenn 2 Schlüssel erwünscht sind
                wkConn2 = new WibuKeyConnected();

                // The box cursor is not moved here. The second key is read from wherever the entry
                // loop above left UsedWibuBox, and EOF there means there is no further box.
                if (((WIBUKEYLib.Wibukey)objTemp).UsedWibuBox.EOF)
                {  // Wenn EOF = True, dann keine weitere WIBU-Box gefunden → Abbruch
                    wkConn2.Error = "Only one key has been connected (" + wkConn.SerialText + ")!";
                    return;
                }

                // Weitere WIBU-Box aktivieren
                ((WIBUKEYLib.Wibukey)objTemp).UsedWibuBox.ConfigurationFlags = 1; // Lesen der Box-Informations inkl.MiCS, aber z.Zt. noch ohne FlashProduktInformation
                ((WIBUKEYLib.Wibukey)objTemp).UsedWibuBox.SetConfiguration();   // Übernahme der Leseflags
                if (((WIBUKEYLib.Wibukey)objTemp).LastErrorCode > 0)
                {
                    wkConn2.Error = "Error: " + ((WIBUKEYLib.Wibukey)objTemp).LastErrorText;
                    return;
                }

                // Weitere Box-Informationen stehen zur Verfügung → weiter mit dem ContextData
                wkConn2.SerialText = ((WIBUKEYLib.Wibukey)objTemp).UsedWibuBox.SerialText;
                wkConn2.Index = ((WIBUKEYLib.Wibukey)objTemp).UsedWibuBox.Index;

                // Lesen des ContextData
                ((WIBUKEYLib.Wibukey)objTemp).UsedRemoteProgramming.Name = "Sample"; // Vorbelegung für Name ist CmReHost - hier eigener Name  für Attach
                ((WIBUKEYLib.Wibukey)objTemp).UsedRemoteProgramming.ModifiedContextComments = false;     // Kein Einlesen des ContextData-Comments
                ((WIBUKEYLib.Wibukey)objTemp).UsedRemoteProgramming.AttachToWibuBox(1);             // Attachen an ersten verfügbaren WIBU-Box
                if (((WIBUKEYLib.Wibukey)objTemp).LastErrorCode > 0)
                {
                    wkConn2.Error = "Error attach to box: " + ((WIBUKEYLib.Wibukey)objTemp).LastErrorText;
                    return;
                }

                string conData2 = ((WIBUKEYLib.Wibukey)objTemp).UsedRemoteProgramming.ModifiedContextData; // Lesen des ContextData
                wkConn2.ContextData = conData2.Replace("\r\n", " ").Replace("\0", "");
                ((WIBUKEYLib.Wibukey)objTemp).UsedBoxEntry.MoveType = 0; // Einträge vom Anfang der Box-Einträge an durchgehen

                ((WIBUKEYLib.Wibukey)objTemp).UsedBoxEntry.MoveFirst();  // Anfang der Box-Einträge
                while ((!((WIBUKEYLib.Wibukey)objTemp).UsedBoxEntry.BOF) && (!((WIBUKEYLib.Wibukey)objTemp).UsedBoxEntry.EOF) && (((WIBUKEYLib.Wibukey)objTemp).UsedWibuBox.Index == wkConn2.Index) && (((WIBUKEYLib.Wibukey)objTemp).UsedWibuBox.SerialText == wkConn2.SerialText))
                { // Solange Box Einträge lesen wie der Index der jeweiligen WIBU-Box mit dem der gerade bearbeiteten übereinstimmt
                    if (((WIBUKEYLib.Wibukey)objTemp).UsedBoxEntry.FirmCode == cnFirmCode)
                    {
                        wkConn2.UserCode = ((WIBUKEYLib.Wibukey)objTemp).UsedBoxEntry.UserCode;
                        if (((WIBUKEYLib.Wibukey)objTemp).UsedBoxEntry.Index == 1 && wkConn2.UserCode != cnMiCSCustomer && wkConn2.UserCode != cnMiCSMaster && (wkConn2.UserCode >> 20) != 5)
                        {
                            wkConn2.Error = "The second connected key is not valid!";
                            return; // ab hier sicher => wengner Berechnung = schnellere Abfrage
                        }
                    }
                    else
                    {
                        wkConn2.Error = "The second connected key is not valid (wrong firmcode:" + ((WIBUKEYLib.Wibukey)objTemp).UsedBoxEntry.FirmCode.ToString() + ")!";
                        return;
                    }

                    ((WIBUKEYLib.Wibukey)objTemp).UsedBoxEntry.MoveNext();    // Nächster Eintrag der Box
                }
            }
        }

        /// <summary>
        /// 0x80040154 does not fit in int, so the unchecked cast yields -2147221164, which is the
        /// value COMException.ErrorCode carries.
        /// </summary>
        internal static bool IsComExceptionRegistryOfDeviceMissing(COMException comException)
            => comException.ErrorCode == unchecked((int)REGDB_E_CLASSNOTREG);


        /// <summary>
        /// Returns null on success or an error text otherwise, and never throws. nKey 2 selects the
        /// next box; any other value uses the first.
        /// </summary>
        public static string Update_Key(string sUpdate, int nKey)
        {
            WIBUKEYLib.Wibukey wkConn = null;
            try
            {
                Object objTemp = new WIBUKEYLib.Wibukey();
                wkConn = (WIBUKEYLib.Wibukey)objTemp;

                // Abfrage, ob auf das COM-Objekt zugegriffen werden kann. Bei Fehler Abbruch
                if (wkConn.LastErrorCode > 0)
                {
                    return "Error accessing the WIBU-Key COM Control: " + wkConn.LastErrorText;
                }

                // Simulationsmodus explizit aus - wird benötigt, wenn SecureLicensing installiert ist, ansonsten funktioniert der Key nicht
                wkConn.WkBoxSimUsed = false;

                wkConn.UsedSubsystem.MoveType = 1;      // 1: via MoveFirst; 3: Direkt über Index - Nr.
                wkConn.UsedSubsystem.MoveFirst();   // Erste verfügbare Box

                wkConn.UsedSubsystem.Select();      // Select des COM-Objekts, kein Box-Zugriff

                if (wkConn.LastErrorCode > 0)
                {
                    return "Error Select: " + wkConn.LastErrorText;
                }

                wkConn.UsedWibuBox.MoveFirst();      // Erste Box ansprechen und INI-File (CmDongle.ini) aktivieren

                if (wkConn.LastErrorCode > 0)
                {
                    return "Error MoveFirst: " + wkConn.LastErrorText;
                }

                if (nKey == 2)
                {
                    // Without this move the update would go to the first box.
                    wkConn.UsedWibuBox.MoveNext();  // Nächste Box ansprechen

                    if (wkConn.LastErrorCode > 0)
                    {
                        return "Error MoveNext: " + wkConn.LastErrorText;
                    }
                }

                // The update data must be set before attaching, because Modify applies what was
                // assigned here.
                wkConn.UsedRemoteProgramming.ModifyUpdateData = sUpdate;

                wkConn.UsedRemoteProgramming.AttachToWibuBox(1);    // Attachen an die erste Box

                // Any failing step returns immediately, so the later steps are not run; only a
                // failed modify still detaches and destroys the attached box.
                if (wkConn.LastErrorCode > 0)
                {
                    return "Error attach: " + wkConn.LastErrorText;
                }

                wkConn.UsedRemoteProgramming.Modify();              // Modifizieren dr Box

                if (wkConn.LastErrorCode > 0)
                {
                    string modifyError = "Error modify: " + wkConn.LastErrorText + "\nWarning: This key is already deleted.";
                    wkConn.UsedRemoteProgramming.Detach();
                    wkConn.UsedRemoteProgramming.Destroy();
                    return modifyError;
                }

                wkConn.UsedRemoteProgramming.Detach();              // Detatchen der Box

                if (wkConn.LastErrorCode > 0)
                {
                    return "Error detach: " + wkConn.LastErrorText;
                }

                wkConn.UsedRemoteProgramming.Destroy();             // Destroy-Methode der Wibu-Box

                if (wkConn.LastErrorCode > 0)
                {
                    return "Error destroy: " + wkConn.LastErrorText;
                }

                return null;
            }
            catch (Exception ex)
            {
                string message = "Error updating Wibu Key";
                log.Error(message, ex);
                return $"{message}: {ex.Message}";
            }
        }

        public static bool IsWibuRuntimeInstalled()
        {
            try
            {
                // Creating the object is only a probe and is not used further.
                Object objTemp = new WIBUKEYLib.Wibukey();
            }
            catch (COMException comException)
            {
                // Only the "class not registered" error means the runtime is missing. Any other
                // COMException falls through to true, and non-COM exceptions propagate.
                if (IsComExceptionRegistryOfDeviceMissing(comException))
                {
                    // Ignore, as this means the dll is not installed or not registered
                    return false;
                }
            }
            return true;
        }

        public static void CheckAndHandleWibuRuntime()
        {
            if (!IsWibuRuntimeInstalled())
            {
                // ShowDialog blocks until the notice is closed, and only then is shutdown
                // requested.
                new WibuRuntimeDialog().ShowDialog();
                Application.Current.Shutdown();
            }
        }
    }
}
