using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.JsonPatch.Adapters;
using Microsoft.AspNetCore.JsonPatch.Exceptions;
using Microsoft.AspNetCore.JsonPatch.Operations;

namespace inPoint.Core.API.Shared
{
    public static partial class JsonPatchDocumentExtensions
    {
        /// <summary>
        /// Applies every operation with the given adapter, one at a time; each failure is recorded
        /// with its exception (so FailOnErrors can tell access and check failures apart) and the
        /// remaining operations still run.
        /// </summary>
        private static List<(JsonPatchError, Exception)> PatchElementWrapped<T>(
            JsonPatchDocument<T> patch, T dataObject, IObjectAdapter elementAdapter)
            where T : class
        {
            if (patch == null)
                throw new ArgumentNullException(nameof(patch));

            var errors = new List<(JsonPatchError, Exception)>();
            foreach (Operation<T> operation in patch.Operations)
            {
                WrappedOperation(elementAdapter,
                    (op, target) => ((Operation<T>)op).Apply((T)target, elementAdapter),
                    operation, dataObject, errors.Add);
            }
            return errors;
        }

        /// <summary>
        /// Applies the operations with the given adapter and reports each failing operation to
        /// <paramref name="logErrorAction"/> instead of stopping at the first one.
        /// </summary>
        public static void ApplyTo<T>(this JsonPatchDocument<T> patch, T objectToApplyTo, IObjectAdapter adapter,
            Action<JsonPatchError> logErrorAction)
            where T : class
        {
            if (patch == null)
                throw new ArgumentNullException(nameof(patch));
            if (adapter == null)
                throw new ArgumentNullException(nameof(adapter));

            foreach (Operation<T> operation in patch.Operations)
            {
                try
                {
                    operation.Apply(objectToApplyTo, adapter);
                }
                catch (JsonPatchException ex) when (logErrorAction != null)
                {
                    logErrorAction(new JsonPatchError(objectToApplyTo, operation, ex.Message));
                }
            }
        }
    }
}
