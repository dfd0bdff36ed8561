/*
 * Stores event records in log files and picks which file to append to or send. Log files are
 * tracked in a map keyed by file name. The map grows as new files are created and as files found
 * in the cache log folder are loaded. One shared search checks, in order, the last file it
 * returned, the files already known, and then any files on disk not yet loaded. The static Log and
 * Send calls reach the logger through ZendaToEngine.Instance, so they need Init to have run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Meldania;
using Meldania.Engine;
using UnityEngine;

public class ZendaToEventLogger : MonoBehaviour {

    private Dictionary<string, ZendaToEventLogFile> logFileReferences = new Dictionary<string, ZendaToEventLogFile>();

    void Start() {

    }

    void Update() {
        
    }

    /// <summary>
    /// Null or invalid records are dropped silently instead of being written.
    /// </summary>
    public static void Log(ZendaToEventsRecord eventsRecord) {
        if (eventsRecord == null || !eventsRecord.IsValid) {
            return;
        }

        var logFile = ZendaToEngine.Instance.EventLogger.GetOrCreateAvailableLogFile();
        logFile.AppendEventsRecord(eventsRecord);
    }

    public static void Send() {
        var logFile = ZendaToEngine.Instance.EventLogger.SearchLogFile_IsReadyToSend();
        if (logFile != null) {
            // Only one ready file is sent per call.
            logFile.Send();
        }
    }

    private ZendaToEventLogFile GetOrCreateAvailableLogFile() {
        var logFile = SearchLogFile_AvailableToAppend();
        if (logFile != null) {
            return logFile;
        }
        logFile = new ZendaToEventLogFile();
        // Dictionary.Add throws if a file with the same name is already registered.
        logFileReferences.Add(logFile.FileName, logFile);
        return logFile;
    }

    /// <summary>
    /// One cache is shared by every filter, so a file found for sending is also the first one
    /// tested when searching for a file to append to.
    /// </summary>
    private ZendaToEventLogFile lastAvailableLogFile;

    private ZendaToEventLogFile SearchLogFile_AvailableToAppend() {
        return SearchLogFile((logFile) => {
            return logFile.IsAvailableToAppend;
        });
    }

    public ZendaToEventLogFile SearchLogFile_IsReadyToSend() {
        return SearchLogFile((logFile) => {
            return logFile.IsReadyToSend;
        });
    }

    private ZendaToEventLogFile SearchLogFile_IsReadyToSendAndFileSizeMaxed() {
        return SearchLogFile((logFile) => {
            return logFile.IsReadyToSend && logFile.IsFileSizeMaxed;
        });
    }

    private ZendaToEventLogFile SearchLogFile(Predicate<ZendaToEventLogFile> filter) {
        if (lastAvailableLogFile != null) {
            if (filter(lastAvailableLogFile)) {
                return lastAvailableLogFile;
            } else {
                // Cleared so a file that no longer matches isn't tried first again.
                lastAvailableLogFile = null;
            }
        }

        foreach (var item in logFileReferences) {
            if (filter(item.Value)) {
                lastAvailableLogFile = item.Value;
                return lastAvailableLogFile;
            }
        }

        // Disk files not yet in the map are loaded and registered even when they fail the filter,
        // so later searches find them in memory; the search stops at the first match, leaving any
        // remaining files unloaded until a later call.
        var localLogFiles = FileIOHelper.GetFiles(MeldaniaCache.GetFullCachePath(ZendaToEventLogFile.LOG_FOLDER_RELATIVE), null);
        foreach (var item in localLogFiles) {
            var fileName = Path.GetFileName(item);
            if (logFileReferences.ContainsKey(fileName)) {
                continue;
            }

            var logFile = new ZendaToEventLogFile(item);
            logFileReferences.Add(logFile.FileName, logFile);

            if (filter(logFile)) {
                lastAvailableLogFile = logFile;
                return lastAvailableLogFile;
            }
        }

        return null;
    }

}
