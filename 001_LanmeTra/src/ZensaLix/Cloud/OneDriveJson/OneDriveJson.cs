/*
 * Plain classes shaped like Microsoft Graph drive-item JSON, which OneDriveProvider fills with
 * Json.NET from listing, lookup, creation and upload-session answers. Property names follow the
 * JSON keys, and keys absent from an answer leave nulls or default values.
 */
using System;

namespace ZensaLix.Cloud.OneDriveJson
{
    /// <summary>
    /// The answer to a children listing: value holds one entry per item, and CreateRoot searches it
    /// while GetFiles iterates it.
    /// </summary>
    public class Rootobject
    {
        public string odatacontext { get; set; }
        public Value[] value { get; set; }
    }

    /// <summary>
    /// One drive item. Its id builds the content, delete and children URLs, and its name becomes
    /// the local file name on download.
    /// </summary>
    public class Value
    {
        public DateTime createdDateTime { get; set; }
        public string cTag { get; set; }
        public string eTag { get; set; }
        public string id { get; set; }
        public DateTime lastModifiedDateTime { get; set; }
        public string name { get; set; }
        public long size { get; set; }
        public string webUrl { get; set; }
        public Createdby createdBy { get; set; }
        public Lastmodifiedby lastModifiedBy { get; set; }
        public Parentreference parentReference { get; set; }
        public Filesysteminfo fileSystemInfo { get; set; }
        /// <summary>
        /// Graph sets the folder facet on folders and the file facet on files; the facet that does
        /// not apply stays null after deserialization.
        /// </summary>
        public Folder folder { get; set; }
        public Specialfolder specialFolder { get; set; }
        public Shared shared { get; set; }
        public string description { get; set; }
        public string microsoftgraphdownloadUrl { get; set; }
        public File file { get; set; }
    }

    public class Createdby
    {
        public User user { get; set; }
        public Application application { get; set; }
    }

    public class User
    {
        public string displayName { get; set; }
        public string id { get; set; }
    }

    public class Application
    {
        public string displayName { get; set; }
        public string id { get; set; }
    }

    /// <summary>
    /// Same shape as Createdby plus the device; User1 and Application1 mirror User and Application
    /// field for field.
    /// </summary>
    public class Lastmodifiedby
    {
        public User1 user { get; set; }
        public Application1 application { get; set; }
        public Device device { get; set; }
    }

    public class User1
    {
        public string displayName { get; set; }
        public string id { get; set; }
    }

    public class Application1
    {
        public string displayName { get; set; }
        public string id { get; set; }
    }

    public class Device
    {
        public string id { get; set; }
    }

    public class Parentreference
    {
        public string driveId { get; set; }
        public string driveType { get; set; }
        public string id { get; set; }
        public string path { get; set; }
    }

    public class Filesysteminfo
    {
        public DateTime createdDateTime { get; set; }
        public DateTime lastModifiedDateTime { get; set; }
    }

    public class Folder
    {
        /// <summary>
        /// childCount is the number of direct children that Graph reports for the folder.
        /// </summary>
        public int childCount { get; set; }
        public View view { get; set; }
    }

    public class View
    {
        public string viewType { get; set; }
        public string sortBy { get; set; }
        public string sortOrder { get; set; }
    }

    public class Specialfolder
    {
        public string name { get; set; }
    }

    public class Shared
    {
        public string scope { get; set; }
        public Owner owner { get; set; }
    }

    public class Owner
    {
        public User2 user { get; set; }
    }

    /// <summary>
    /// User2 mirrors User and describes the owner of a shared item.
    /// </summary>
    public class User2
    {
        public string displayName { get; set; }
        public string id { get; set; }
    }

    public class File
    {
        public string mimeType { get; set; }
        public Hashes hashes { get; set; }
    }

    public class Hashes
    {
        public string sha1Hash { get; set; }
    }

    /// <summary>
    /// The answer to createUploadSession: Upload sends the file bytes with a PUT to uploadUrl,
    /// which expires at expirationDateTime.
    /// </summary>
    public class createuploadsession_answer
    {
        public string odatacontext { get; set; }
        public string uploadUrl { get; set; }
        public DateTime expirationDateTime { get; set; }
        public string[] nextExpectedRanges { get; set; }
    }
}
