/*
 * Classes that JSON responses from the drive API are read into, with each DataMember name matching
 * a JSON key. SDData_File adds file-only fields to the common item fields of SDData_Base, and
 * SDFiles wraps a list of files under data. The nested objects from and shared_with map to their
 * own small classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace FgwSkyDrive
{
    [DataContract]
    public class SDData_Base
    {
        [DataMember(Name = "id")]
        public string id { get; set; }

        [DataMember(Name = "from")]
        public SDData_From from { get; set; }

        [DataMember(Name = "name")]
        public string name { get; set; }

        [DataMember(Name = "description")]
        public string description { get; set; }

        [DataMember(Name = "parent_id")]
        public string parent_id { get; set; }

        [DataMember(Name = "upload_location")]
        public string upload_location { get; set; }

        [DataMember(Name = "count")]
        public int count { get; set; }

        [DataMember(Name = "link")]
        public string link { get; set; }

        [DataMember(Name = "type")]
        public string type { get; set; }

        [DataMember(Name = "shared_with")]
        public SDData_SharedWith shared_with { get; set; }

        [DataMember(Name = "created_time")]
        public string created_time { get; set; }

        [DataMember(Name = "updated_time")]
        public string updated_time { get; set; }

        /// <summary>
        /// Parses updated_time on each read and is not a DataMember, so serializers ignore it. A
        /// null or unparseable string makes DateTimeOffset.Parse throw.
        /// </summary>
        public DateTimeOffset UpdatedTime
        {
            get { return DateTimeOffset.Parse(this.updated_time); }
        }
    }

    /// <summary>
    /// Has no [DataContract]. Under DataContractJsonSerializer rules such a type is read by its
    /// public property names, so data matches the JSON key data.
    /// </summary>
    public class SDFiles
    {
        public List<SDData_File> data { get; set; }
    }

    [DataContract]
    public class SDData_From
    {
        [DataMember(Name = "name")]
        public string name { get; set; }

        [DataMember(Name = "id")]
        public string id { get; set; }
    }

    [DataContract]
    public class SDData_SharedWith
    {
        [DataMember(Name = "access")]
        public string access { get; set; }
    }

    [DataContract]
    public class SDData_File : SDData_Base
    {
        [DataMember(Name = "size")]
        public int size { get; set; }

        [DataMember(Name = "comments_count")]
        public int comments_count { get; set; }

        [DataMember(Name = "comments_enabled")]
        public bool comments_enabled { get; set; }

        [DataMember(Name = "is_embeddable")]
        public bool is_embeddable { get; set; }

        [DataMember(Name = "source")]
        public string source { get; set; }

        /// <summary>
        /// Makes a file show as its name wherever it is converted to a string.
        /// </summary>
        public override string ToString()
        {
            return this.name;
        }
    }
}
