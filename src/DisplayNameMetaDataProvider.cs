using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web.Mvc;

namespace ca.PriveRen.BraleRix.Website
{
    /// <summary>
    /// DataAnnotations metadata that gives a property without a display name its name split into words:
    /// ParentLineCodeMale is shown as "Parent Line Code Male".
    /// </summary>
    public class DisplayNameMetaDataProvider : DataAnnotationsModelMetadataProvider
    {
        protected override ModelMetadata CreateMetadata(IEnumerable<Attribute> attributes, Type containerType,
            Func<object> modelAccessor, Type modelType, string propertyName)
        {
            ModelMetadata metadata = base.CreateMetadata(attributes, containerType, modelAccessor, modelType, propertyName);
            if (metadata.DisplayName == null && propertyName != null)
            {
                metadata.DisplayName = Regex.Replace(propertyName, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
            }
            return metadata;
        }
    }
}
