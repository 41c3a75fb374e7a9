/*
 * Five kinds of event that can be notified, from Launch to AccessBanned.
 */
namespace MHAutoPatchNet.Services;

public enum NotifyEvent { Launch, PatchError, SyncError, Crash, AccessBanned }
