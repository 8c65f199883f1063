/*
 * Defines the shape every recommendation shares. Subclasses supply fixed text and an async check
 * against the database, and the caller stores that check's outcome in IsRecommended before
 * returning the object.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace SelteRia.Recommendations
{
    public abstract class BaseRecommendation
    {
        /// <summary>
        /// Serialized by name, so JSON carries "Normal" rather than 1.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum SeverityType
        {
            Low = 0,
            Normal = 1,
            High = 2,
            Extreme = 3
        }
        public string Title { get => this.GetTitle(); }
        public string Summary { get => this.GetDescription(); }
        public string Description { get => this.GetSummary(); }
        public SeverityType Severity { get => this.GetSeverity(); }
        public bool IsRecommended { get; set; }

        public abstract string GetTitle();
        public abstract string GetSummary();
        public abstract string GetDescription();
        public virtual SeverityType GetSeverity()
        {
            return SeverityType.Normal;
        }
        /// <summary>
        /// This constructor must stay public and parameterless, since RecommendationData builds
        /// each subclass through Activator.CreateInstance.
        /// </summary>
        public BaseRecommendation() { }
        public abstract Task<bool> GetIsRecommended(TDSContext db, int schoolId);
    }
}
