/*
 * Custom MVC model binder for SearchQuery. It reads the whole request body as UTF-8 JSON and
 * deserializes it with Newtonsoft. It then walks the parameters and replaces each loosely typed
 * Values payload with a concrete object chosen by the parameter's ValType. Enum types are parsed
 * from strings, geo types are built from a JSON object keyed by shape name, and plain types pass
 * through unchanged. An unparsable enum value or an unsupported ValType throws and aborts binding;
 * otherwise the converted model is reported as a successful bind.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FileSize = Nornenia.Unify.Common.FileSize;
using GeoPoint = Nornenia.Unify.Common.Search.Geo.GeoPointValue;
using Nornenia.Unify.Common.Search;
using Nornenia.Unify.Common.Search.Geo;
using Nornenia.Utils;
using ValueType = Nornenia.Unify.Common.Search.ValueType;

namespace inPoint.Core.API.Services.SearchQueryBinder
{
    public class SearchQueryModelBinder : IModelBinder
    {
        public async Task BindModelAsync(ModelBindingContext bindingContext)
        {
            if (bindingContext == null)
            {
                throw new ArgumentNullException(nameof(bindingContext));
            }
            //получение строки Json из запроса
            var request = bindingContext.HttpContext.Request;
            using var requestStream = new StreamReader(request.Body, Encoding.UTF8);
            string streamText = await requestStream.ReadToEndAsync();
            //десериализация строки Json в объект
            var model = JsonConvert.DeserializeObject<SearchQuery>(streamText);

            // The null-conditional Count makes the comparison false when Parameters is null, so a
            // query without parameters skips the loop.
            for (var i = 0; i < model.Parameters?.Count; i++)
            {
                SearchParam parameter = model.Parameters[i];
                switch (parameter.ValType)
                {
                    case ValueType.FileSize: //enum
                        // The 'as string' cast yields null for non-string payloads such as JSON
                        // numbers or objects, and TryParse rejects null, so those throw below.
                        // Parsing is case-sensitive and also accepts numeric strings.
                        if (Enum.TryParse(parameter.Values as string, out FileSize f))
                        {
                            parameter.Values = f;
                        }
                        else
                        {
                            throw new ArgumentException($"Не удалось преобразовать SearchQuery.Parameters.Values в перечисление FileSize.");
                        }
                        break;
                    case ValueType.CategoryType: //enum
                        // Same string-to-enum rule as the FileSize case, targeting ItemType
                        // instead.
                        if (Enum.TryParse(parameter.Values as string, out ItemType y))
                        {
                            parameter.Values = y;
                        }
                        else
                        {
                            throw new ArgumentException($"Не удалось преобразовать SearchQuery.Parameters.Values в перечисление ItemType.");
                        }
                        break;
                    // Geo values must be a JSON object whose first property names the shape. The
                    // name is lowercased, so {"GeoCircle": {...}} matches "geocircle" and its
                    // inner object becomes a GeoCircle. Unknown names, a non-object payload or
                    // later properties leave Values as deserialized.
                    case ValueType.Geo: //Geo объект
                    case ValueType.GeoIntersection:
                        //коренной и единсвенный параметр - первое свойство - название объекта, наличие свойства Values.
                        if ((parameter.Values is JObject jo) && (jo.First is JProperty rj) && rj.HasValues)
                        {
                            //тип объекта
                            switch (rj.Name.ToLowerInvariant())
                            {
                                case "geopoint":
                                    GeoPointValue gp = rj.Value.ToObject<GeoPointValue>();
                                    parameter.Values = gp;
                                    break;
                                case "geocircle":
                                    GeoCircle gc = rj.Value.ToObject<GeoCircle>();
                                    parameter.Values = gc;
                                    break;
                                case "geoshape":
                                    GeoShape gs = rj.Value.ToObject<GeoShape>();
                                    parameter.Values = gs;
                                    break;
                            }
                        }
                        break;
                    // These types are used exactly as Newtonsoft produced them, with no
                    // conversion.
                    case ValueType.Id:
                    case ValueType.String:
                    case ValueType.StringArray:
                    case ValueType.Bool:
                    case ValueType.Date:
                        //обработка не требуется
                        break;
                    // Any ValType not listed above is rejected with an exception rather than
                    // passed through.
                    default:
                        throw new ArgumentException($"{parameter.ValType.ToString()}: тип параметра не поддерживается.");
                }
            }
            // Reached only when every parameter got through the switch; the mutated model itself
            // is the bound result.
            bindingContext.Result = ModelBindingResult.Success(model);
            return;
        }
    }
}
