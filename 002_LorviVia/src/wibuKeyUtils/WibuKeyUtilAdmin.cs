/*
 * Decides whether the attached WibuKey box holds admin rights. CheckAdminKey first reads the
 * context data of the first local box through LoadAdminKeyContext. It then passes that text to
 * CheckAdminKeyEntries, which loads it into a simulated box and scans its entries for one fixed
 * firm code and user code pair. An empty context skips the scan and yields false. If a context was
 * read but no pair matches, the denial and the box serial go to RestConnectorFunctions.WriteLog.
 */
using log4net;
using LorviVia.aspects;
using LorviVia.utils;
using WIBUKEYLib;

namespace LorviVia.wibuKeyUtils;

[LoggingAspect]
public class WibuKeyUtilAdmin {
    private static readonly ILog logger = LogManager.GetLogger(typeof(WibuKeyUtilAdmin));

    /// <summary>
    ///     Checks key for admin priviliges
    /// </summary>
    public static bool CheckAdminKey(int userId) {
        var start = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        if (logger.IsDebugEnabled) logger.Debug("CheckAdminKey() - Start");

        var    keyFound   = false;
        string keyContext = LoadAdminKeyContext();

        // Whitespace-only context counts as missing, so the result is false and no denial is
        // logged.
        if (!string.IsNullOrWhiteSpace(keyContext)) keyFound = CheckAdminKeyEntries(keyContext, userId);

        if (logger.IsDebugEnabled)
            logger.Debug("CheckAdminKey() - End: " + (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - start));

        return keyFound;
    }

    /// <summary>
    ///     Reference function to test Admin Withdraws
    /// </summary>
    private static bool CheckAdminKeyEntries(string sKeyContext, int userId) {
        var start = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        if (logger.IsDebugEnabled) logger.Debug("CheckAdminKeyEntries() - Start");

        var      keyFound = false;
        string   sKeyInfo = "";
        // Entries are stored at Index - 1, so the loop below expects indexes from 1 to 10. For
        // example, the entry with Index 1 fills slot 0.
        var      nKeyFCs  = new int[10];
        var      nKeyUCs  = new int[10];
        Wibukey  key;
        string  sMessage;

        if (string.IsNullOrWhiteSpace(sKeyContext))
            sKeyInfo = "";
        else {
            key = new Wibukey();
            if (key.LastErrorCode > 0) sMessage = "KEY error: " + key.LastErrorText;

            // Simulation is on here and off in LoadAdminKeyContext, so this object works on the
            // context text passed in, not on the box read there.
            key.WkBoxSimUsed = true;
            key.UsedRemoteProgramming.OriginalContextData =
                sKeyContext; // can ommitted if autodetect is formerly used
            key.UsedRemoteProgramming.ModifiedContextComments = false;
            key.UsedRemoteProgramming.ModifyUpdateComments = false;
            key.UsedRemoteProgramming.Name = "Server";
            //---  reconstruct the sample function from Remote Subsystem
            key.UsedRemoteProgramming.Create();
            if (key.LastErrorCode > 0) sMessage = "KEY error (CreateRemoteProgramming): " + key.LastErrorText;
            key.UsedSubsystem.MoveType = 8; //  FindRemote keys
            key.UsedSubsystem.MoveFirst();
            key.UsedSubsystem.Select();
            //--- movement in boxes
            key.UsedWibuBox.MoveFirst();
            if (key.LastErrorCode > 0) sMessage = "KEY error (MoveFirst): " + key.LastErrorText;
            // The serial text also signals that a box was reached. If it stays empty, the match
            // loop below is skipped and the result is false.
            sKeyInfo = key.UsedWibuBox.SerialText;
            //--- movement in BoxEntries
            key.UsedBoxEntry.MoveType = 0; //bentFirmCode
            key.UsedBoxEntry.MoveFirst();
            // Walks the entries until BOF or EOF, copying each firm code and user code into the
            // slot given by the entry's index.
            while (!key.UsedBoxEntry.BOF && !key.UsedBoxEntry.EOF) {
                nKeyFCs[key.UsedBoxEntry.Index - 1] = key.UsedBoxEntry.FirmCode;
                nKeyUCs[key.UsedBoxEntry.Index - 1] = key.UsedBoxEntry.UserCode;
                key.UsedBoxEntry.MoveNext();
                if (key.LastErrorCode > 0) sMessage = "KEY error (MoveNext): " + key.LastErrorText;
            }
        }

        // All ten slots are checked. Slots never filled stay 0 and cannot match, because the
        // required firm code is not 0.
        keyFound = false;
        if (!string.IsNullOrWhiteSpace(sKeyInfo)) {
            for (var i = 1; i <= 10; i++) {
                if (nKeyFCs[i - 1] == 893 && nKeyUCs[i - 1] == 16777215) {
                    keyFound = true;
                    break;
                }
            }
        }

        // The serial is part of the denial message and may be empty.
        if (!keyFound)
            RestConnectorFunctions.WriteLog(RestConnectorFunctions.CnAdmin,
                "Administrator access denied! (Key:" + sKeyInfo + ")");

        if (logger.IsDebugEnabled)
            logger.Debug("CheckAdminKeyEntries() - End: " + (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - start));

        return keyFound;
    }

    /// <summary>
    /// Takes the first box found, turns on its auto-renew configuration, attaches remote
    /// programming to it and returns its modified context data. Each step runs only if no earlier
    /// step set keyError, so any failure returns an empty string.
    /// </summary>
    private static string LoadAdminKeyContext() {
        var start = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        if (logger.IsDebugEnabled) logger.Debug("LoadAdminKeyContext() - Start");

        bool   keyError        = false;
        string serializedInfos = "";

        var key = new Wibukey();
        if (key.LastErrorCode > 0) keyError = true;

        if (!keyError) {
            key.WkBoxSimUsed = false;
            key.UsedSubsystem.MoveType = 1; // bstUSERNUMBER
            key.UsedSubsystem.MoveFirst();
            key.UsedSubsystem.Select();
            if (key.UsedSubsystem.BOF) keyError = true;
        }

        if (!keyError) {
            key.UsedWibuBox.MoveFirst(); // bwMOVEFIRST ignore filter settings
            if (key.LastErrorCode > 0) keyError = true;
            if (key.UsedWibuBox.BOF) keyError = true;
        }

        if (!keyError) {
            key.UsedWibuBox.ConfigurationFlags = 1; // fpc.AutoRenew;
            key.UsedWibuBox.SetConfiguration();
            if (key.LastErrorCode > 0) keyError = true;
        }

        if (!keyError) {
            // The index of the box selected by MoveFirst, used to attach remote programming to
            // that same box.
            var index = key.UsedWibuBox.Index;
            key.UsedRemoteProgramming.Name = "Sample";
            key.UsedRemoteProgramming.ModifiedContextComments =
                false; // don't modify infos in ModifiedContextComments/ModifiedContextData
            key.UsedRemoteProgramming.AttachToWibuBox(index);
            if (key.LastErrorCode > 0) keyError = true;
        }

        if (!keyError) {
            serializedInfos = key.UsedRemoteProgramming.ModifiedContextData;
            // CRLF breaks become spaces so the context is a single line; for example "A\r\nB"
            // becomes "A B".
            serializedInfos = serializedInfos.Replace("\r\n", " ");
        }

        if (logger.IsDebugEnabled)
            logger.Debug("LoadAdminKeyContext() - End: " + (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - start));

        return serializedInfos;
    }
}
