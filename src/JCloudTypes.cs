/*
 * Declares the value, state, error and change records for JCloud key-value and document storage:
 * external change batches with a reason, per-key old and new values tagged by type, and document
 * version lists paired with a hash.
 */
using System;

public enum JCloudDataChangeReason
{
    JCloudDataServerChange,
    JCloudDataInitialSyncChange,
    JCloudDataQuotaViolationChange,
    JCloudDataAccountChange,
}

public struct JCloudDataExternalChange
{
    public JCloudDataChangeReason Reason;
    public JCloudKeyValueChange[] ChangedKeyValues;
}

public enum JCloudDataValueType
{
    JCloudDataNull,
    JCloudDataInt,
    JCloudDataFloat,
    JCloudDataString,
}

public enum JCloudDocumentChangeType
{
    Added,
    Changed,
    Removed,
}

public enum JCloudDocumentError
{
    PluginError,
    InvalidArguments,
    DocumentNotFound,
    OverwriteError,
    NativeError,
    CloudUnavailable,
    InvalidVersionIdentifier,
    InvalidVersionsHash,
    DownloadTimeout,
    InvalidPlatform,
    SyncError,
}

public struct JCloudDocumentExternalChange
{
    public string path;
    public JCloudDocumentChangeType change;
}

public enum JCloudDocumentState
{
    JCloudDocumentStateClosed,
    JCloudDocumentStateOpening,
    JCloudDocumentStateNormal,
    JCloudDocumentStateInConflict,
    JCloudDocumentStateEditingDisabled,
}

public struct JCloudDocumentVersionMetadata
{
    public byte[] uniqueIdentifier;
    /// <summary>
    /// An unset modificationDate is DateTime.MinValue, the default for DateTime.
    /// </summary>
    public DateTime modificationDate;
    public bool isCurrent;
}

public struct JCloudDocumentVersions
{
    public string versionsHash;
    public JCloudDocumentVersionMetadata[] versionsMetadata;
}

public struct JCloudKeyValueChange
{
    public string Key;
    public JCloudDataValueType OldValueType;
    /// <summary>
    /// OldValue and NewValue are untyped objects beside their type tags, and a boxed int must be
    /// unboxed as int, so casting one straight to float throws InvalidCastException.
    /// </summary>
    public object OldValue;
    public JCloudDataValueType NewValueType;
    public object NewValue;
}
