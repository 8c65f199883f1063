/*
 * A Swashbuckle schema filter that marks every object-typed schema as nullable in the generated
 * OpenAPI document, leaving other schema types unchanged.
 */
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace ZenvaFen.Swagger
{
    public class ExplicitRequiredParameterFilter : ISchemaFilter
    {
        public void Apply(OpenApiSchema schema, SchemaFilterContext context)
        {
            if (schema.Type == "object")
                schema.Nullable = true;
        }
    }
}
