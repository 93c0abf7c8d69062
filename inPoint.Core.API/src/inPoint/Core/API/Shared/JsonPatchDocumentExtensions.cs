/*
 * Applies JSON Patch documents to objects and collects each failure as a pair of a JsonPatchError
 * and an optional exception, then turns such a list into one API exception. One routine runs all
 * test operations first and returns before any other operation runs if one fails; only then does
 * it apply the remaining operations through the given adapter. Another routine runs a single
 * operation and passes any thrown exception to a callback instead of letting it propagate.
 * FailOnErrors consumes the collected list and picks the exception kind from the exception types
 * it holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using inPoint.Core.SDK.ApiErrors;
using inPoint.Utils;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.JsonPatch.Adapters;
using Microsoft.AspNetCore.JsonPatch.Operations;
using LoggingEvents = inPoint.Core.SDK.Shared.LoggingEvents;

namespace inPoint.Core.API.Shared
{
    public static partial class JsonPatchDocumentExtensions
    {
        public static List<(JsonPatchError, Exception)> PatchElement<T>(
            this JsonPatchDocument<T> patch, T dataObject,
            IObjectAdapter elementAdapter)
            where T: class
        {
            return PatchElementWrapped(patch, dataObject, elementAdapter);
        }
    
        private static List<(JsonPatchError, Exception)> PatchElementTestFirst<T>(
            JsonPatchDocument<T> patch, T dataObject,
            Microsoft.AspNetCore.JsonPatch.Adapters.IObjectAdapter adapter)
            where T: class
        {
            var errors = new List<(JsonPatchError, Exception)>();

            
            // Test operations are checked before anything gets changed
            var testOperations = new JsonPatchDocument<T>();
            testOperations.Operations.AddRange(patch.Operations.Where(po => po.OperationType == OperationType.Test));
            if (testOperations.Operations.Any())
            {
                // Errors come back through the callback rather than being thrown, so every failing
                // test is recorded.
                testOperations.ApplyTo(dataObject, jsonPatchError => {
                    errors.Add((jsonPatchError, null));
                });

                // Returning here means no add, replace, remove, move or copy operation runs once
                // any test fails.
                if (errors.Any())
                {
                    return errors;
                }
            }
            
            // Process the remaining operations
            var patchOperations = new JsonPatchDocument<T>();
            patchOperations.Operations.AddRange(patch.Operations.Where(po => po.OperationType != OperationType.Test));
            if (patchOperations.Operations.Any())
            {
                // Errors from these operations are stored with a null exception, so FailOnErrors
                // counts them as other errors.
                patchOperations.ApplyTo(dataObject, adapter, jsonPatchError => {
                    errors.Add((jsonPatchError, null));
                });
            }

            return errors;
        }

        /// <summary>
        /// Wraps the invokation of the given <paramref name="path"/> of an <see cref="Operation"/> into recordring an error
        /// </summary>
        private static void WrappedOperation<T>(IObjectAdapter adapter,
            Action<Operation, object> op, Operation<T> path, T dataObject,
            Action<(JsonPatchError, Exception)> onError)
            where T: class
        {
            try
            {
                op(path, dataObject);
            }
            catch (ObjectAdapterException oae)
            {
                // The exception is kept next to its message so FailOnErrors can sort the error by
                // exception type.
                onError((new JsonPatchError(dataObject, path, oae.Message), oae));
            }
            catch (Exception e)
            {
                onError((new JsonPatchError(dataObject, path, e.Message), e));
            }
        }

        /// <summary>
        /// Fail on errors grouped by its common reasons or return the error otherwise
        /// </summary>
        public static void FailOnErrors(this List<(JsonPatchError, Exception)> jsonPatchErrors,
            LoggingEvents eventId = LoggingEvents.DataException)
        {
            // A null or empty list returns without throwing.
            if (!(jsonPatchErrors?.Any() ?? false)) return;
            var numAccess = jsonPatchErrors.Count(tup => tup.Item2 is AccessFailedException);
            var numCheck = jsonPatchErrors.Count(tup => tup.Item2 is CheckFailedException);
            // Empty messages are skipped, a period is added where one is missing, and the messages
            // are joined one per line.
            var errorMessages = jsonPatchErrors
                .Where(tup => !String.IsNullOrEmpty(tup.Item1?.ErrorMessage))
                .Select(tup => tup.Item1.ErrorMessage.EndsWith(".") ? tup.Item1.ErrorMessage : tup.Item1.ErrorMessage + ".")
                .JoinNotNull(Environment.NewLine);
            
            // Entries whose exception is null or of another type make the failure general. For
            // example, 3 errors with 1 access and 1 check failure give 3 > 2, so PatchFailedOther
            // is thrown; 1 access and 1 check failure alone give PatchFailedAccess.
            if (jsonPatchErrors.Count > numAccess + numCheck)
            {
                throw ApiException.PatchFailedOther("Error(s) when patching: " + errorMessages, eventId);
            }
            if (numAccess > 0)
            {
                throw ApiException.PatchFailedAccess("Access(es) when patching: " + errorMessages, eventId);
            }
            throw ApiException.PatchFailedCheck("Check(s) when patching: " + errorMessages, eventId);
        }


    }
}
