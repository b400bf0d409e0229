/*
 * Stores quality-check lists, their steps, and the instructions within each step. Steps and
 * instructions build a composite string key from the parent ids, and lists compare by Id for
 * distinct queries.
 */
using Newtonsoft.Json;
using System;
using SQLite;
using System.Collections.Generic;
using TraceApp.Model.Attributes;

// ReSharper disable PossibleMultipleEnumeration

namespace TraceApp.Model.SQLTableModel
{
    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class QcInstruction
    {
        /// <summary>
        /// The key is built from the ids each time it is read, for example ListId 3, StepId 7 and
        /// Id 12 give "3-7-12". The setter lets the mapper assign the column, but the value goes
        /// into _pk, which the getter never reads.
        /// </summary>
        [PrimaryKey]
        [JsonIgnore]
        public string Pk {
            get => $"{ListId}-{StepId}-{Id}";
            set => _pk = value;
        }

        private string _pk = string.Empty;

        public int Id { get; set; }

        public int ListId { get; set; }

        public int StepId { get; set; }

        public string Name { get; set; }

        public DateTime Modified { get; set; }
    }

    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class QcList
    {
        /// <summary>
        /// Lists use their plain Id as key, because they are not nested under another record.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        public string Name { get; set; }

        public DateTime Modified { get; set; }

        /// <summary>
        /// Deleted is null while the list is active and holds a date once it is marked deleted; the
        /// row itself stays.
        /// </summary>
        public DateTime? Deleted { get; set; }

        public int Rank { get; set; }

        /// <summary>
        /// The list shows up as its name when it is turned into text.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Treats lists with the same Id as equal, so Distinct keeps one per Id whatever the other
        /// fields hold. Both arguments must be non-null because Equals reads their Id.
        /// </summary>
        public class DistinctComparer : IEqualityComparer<QcList>
        {
            public bool Equals(QcList x, QcList y)
            {
                return x.Id == y.Id;
            }

            public int GetHashCode(QcList obj)
            {
                return obj.Id.GetHashCode();
            }
        }
    }

    [ShouldCreateOnInstall]
    [ShouldDeleteOnAssetListCleanUp]
    public class QcStep
    {
        /// <summary>
        /// The key is built as "ListId-Id", for example "3-7" for step 7 of list 3, so steps that
        /// share an Id in different lists stay apart.
        /// </summary>
        [PrimaryKey]
        [JsonIgnore]
        public string Pk {
            get => $"{ListId}-{Id}";
            set => _pk = value;
        }

        private string _pk = string.Empty;

        public int Id { get; set; }

        public int ListId { get; set; }

        public string Name { get; set; }

        public string PhotoName { get; set; }

        public string PhotoLink { get; set; }
        
        public DateTime Modified { get; set; }

        public int Rank { get; set; }
    }
}
