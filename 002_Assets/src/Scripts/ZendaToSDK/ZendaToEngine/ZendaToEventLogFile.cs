/*
 * Keeps a batch of event records in a cache file, each one written as JSON behind a separator, and
 * tracks whether that file can take more records or be sent. The parameterless constructor starts
 * a new file named from a hash of a fresh GUID, and the path constructor reopens a file found on
 * disk. Send posts the file through a request. Only on an ok response does it delete the file and
 * mark it sent, and while a send is pending the file takes no appends and is not offered for
 * sending again.
 */
using System;
using System.IO;
using Meldania;
using Meldania.Engine;

public class ZendaToEventLogFile {

    public ZendaToEventLogFile() {
        FileName = EncodeHelper.Md5Hash(Guid.NewGuid().ToString(), 10);
        AbsoluteFilePath = MeldaniaCache.GetFullCachePath(Path.Combine(LOG_FOLDER_RELATIVE, FileName));
    }

    public ZendaToEventLogFile(string absoluteFilePath) {
        this.AbsoluteFilePath = absoluteFilePath;
        this.FileName = Path.GetFileName(absoluteFilePath);
    }

    public string FileName { get; private set; }
    public string AbsoluteFilePath { get; private set; }

    public void AppendEventsRecord(ZendaToEventsRecord eventsRecord) {
        FileIOHelper.EnsureDirectory(AbsoluteFilePath);
        // The separator goes before each record, so the file begins with it and ReadRecords drops
        // the empty leading piece through RemoveEmptyEntries.
        File.AppendAllText(AbsoluteFilePath, LOG_SEPARATOR + eventsRecord.SerializeToJson());
    }

    public ZendaToEventsRecord[] ReadRecords() {
        string text = File.ReadAllText(AbsoluteFilePath);
        string[] SPLITTER = { LOG_SEPARATOR };
        string[] records = text.Split(SPLITTER, StringSplitOptions.RemoveEmptyEntries);
        if (records.Length > 0) {
            ZendaToEventsRecord[] logs = new ZendaToEventsRecord[records.Length];

            for (int i = 0; i < records.Length; i++) {
                if (string.IsNullOrEmpty(records[i])) {
                    continue;
                }

                var log = new ZendaToEventsRecord();
                log.DeserializeFromJson(records[i]);
                logs[i] = log;
            }

            return logs;
        } else {
            return new ZendaToEventsRecord[0];
        }
    }

    /// <summary>
    /// The size check sees only the current length, so a file at 4,000 bytes still accepts a record
    /// that takes it past the 4,096-byte cap.
    /// </summary>
    public bool IsAvailableToAppend => Exists && FileSizeMaxed == false && IsSending == false && IsDeleted == false;
    public bool IsFileSizeMaxed => Exists && FileSizeMaxed;
    public bool IsReadyToSend => Exists && IsSending == false && IsDeleted == false;

    public long CurrentFileSize => FileIOHelper.GetFileSize(AbsoluteFilePath);
    private bool FileSizeMaxed => CurrentFileSize >= LOG_MAX_FILE_SIZE;

    public bool Exists => FileIOHelper.FileExists(AbsoluteFilePath);

    public bool IsSending { get; private set; }
    public bool IsSent { get; private set; }
    public bool IsDeleted { get; private set; }

    public void Send() {
        IsSending = true;
        var request = new ZendaToEventLogRequest(this);
        request.MakeRequest(EventLogResponse);
    }

    private void EventLogResponse(ZendaToEventLogResponse response) {
        // On a failed response only IsSending resets, so the file stays in place and IsReadyToSend
        // turns true again for a retry.
        if (response.ok) {
            DeleteLogFile();
            IsSent = true;
        }
        IsSending = false;
    }

    private void DeleteLogFile() {
        FileIOHelper.Delete(AbsoluteFilePath);
        IsDeleted = true;
    }

    public const string LOG_SEPARATOR = "##########";
    public const string LOG_FOLDER_RELATIVE = "ZendaToCache/Events/";
    public const long LOG_MAX_FILE_SIZE = 4 * 1024;
}
