/*
 * Exposes template operations as WCF service methods that forward to ServiceClient: listing,
 * lookup by path or id, update, delete, creating a document from a template, and placeholder
 * replacement. Each method logs its call, runs one ServiceClient call on the thread pool and
 * blocks the request thread until it has the result. It then logs that result and returns it.
 * Exceptions raised inside each try block are logged with the method name and rethrown as a
 * FaultException that carries only the message. The methods share logger, ServiceClient and the
 * caller identity from UserName or CurrentUser, and keep no state between calls.
 */
namespace Nornenia.Unify.WCF
{
    using System;
    using System.ServiceModel;
    using System.Threading.Tasks;

    using Nornenia.Unify.Common;
    using inPoint.Common.DocTemplates;

    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        public DocTemplate[] GetTemplates(int profileUserId, DocTemplateFilter filter = null)
        {
            // The caller name is read once on the request thread, and the lambda below captures
            // this local, so the log line and the Find call use the same value.
            var userName = this.UserName;

            logger.Debug(nameof(GetTemplates) + "([" + userName.ToStringEx() + "],[" + profileUserId.ToStringEx() + "])" +
                         ($"{nameof(filter)}: {filter}"));

            try
            {
                // GetResult blocks this request thread until Find finishes. Any failure comes out
                // as the original exception, so the catch below sees the real cause.
                var res = Task.Run(() => this.ServiceClient.Find(profileUserId, filter, userName)).GetAwaiter().GetResult();

                // A null result logs an empty count and is returned to the client as null, not
                // turned into a fault.
                logger.Debug(nameof(GetTemplates) + $": Результат {res?.Length}");

                return res;
            }
            catch (Exception ex)
            {
                logger.Error(nameof(GetTemplates), ex);
                // The client gets only ex.Message as the fault reason; the stack trace and inner
                // exceptions are kept only in the log entry written just above.
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Same flow as GetTemplates, but it looks up one template by its path, passing
        /// templatePath to the service and the log as given.
        /// </summary>
        public DocTemplate GetTemplateByName(int profileUserId, string templatePath)
        {
            var userName = this.UserName;

            logger.Debug(nameof(GetTemplateByName) + "([" + userName.ToStringEx() + "],[" + profileUserId.ToStringEx() + "], [" + templatePath + "])");

            try
            {
                // Blocks until the lookup completes. Failures come out as the original
                // exception and are caught below.
                var res = Task.Run(() => this.ServiceClient.GetByTemplatePath(profileUserId, templatePath, userName)).GetAwaiter().GetResult();

                logger.Debug(nameof(GetTemplateByName) + $": Результат {res}");

                return res;
            }
            catch (Exception ex)
            {
                logger.Error(nameof(GetTemplateByName), ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Same as GetTemplateByName but keyed by templateId instead of path; both pass the
        /// captured user name to the service.
        /// </summary>
        public DocTemplate GetTemplateById(int profileUserId, string templateId)
        {
            var userName = this.UserName;

            logger.Debug(nameof(GetTemplateById) + "([" + userName.ToStringEx() + "],[" + profileUserId.ToStringEx() + "], [" + templateId + "])");

            try
            {
                // Blocks until the lookup completes. Failures come out as the original
                // exception and are caught below.
                var res = Task.Run(() => this.ServiceClient.GetByTemplateId(profileUserId, templateId, userName)).GetAwaiter().GetResult();

                logger.Debug(nameof(GetTemplateById) + $": Результат {res}");

                return res;
            }
            catch (Exception ex)
            {
                logger.Error(nameof(GetTemplateById), ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Unlike the lookups, the service call receives only the profile id and the model; the
        /// user name appears in the log alone.
        /// </summary>
        public DocTemplateInfoFull Update(int profileUserId, DocTemplate model)
        {
            logger.Debug(nameof(Update) + "([" + this.UserName + "],[" + profileUserId.ToStringEx() + "]" + $"{nameof(model)}: {model}");

            try
            {
                // GetAwaiter().GetResult() rethrows the task's own exception rather than an
                // AggregateException as Result would, so ex.Message below is the service's
                // message.
                var res = Task.Run(() => this.ServiceClient.Update(profileUserId, model)).GetAwaiter().GetResult();

                logger.Debug(nameof(Update) + $": Update завершен ({res})");

                return res;

            }
            catch (Exception ex)
            {
                logger.Error(nameof(Update), ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Removes a template by id and returns the DocTemplateChanges the service reports; like
        /// Update, it passes no user name to the service.
        /// </summary>
        public DocTemplateChanges Delete(int profileUserId, string templateId)
        {
            logger.Debug(nameof(Delete) + "([" + this.UserName + "],[" + profileUserId.ToStringEx() + "]" + nameof(templateId) + ": " + templateId);

            try
            {
                var res = Task.Run(() => this.ServiceClient.Delete(profileUserId, templateId)).GetAwaiter().GetResult();

                logger.Debug(nameof(Delete) + $": Delete завершен ({res})");

                return res;

            }
            catch (Exception ex)
            {
                logger.Error(nameof(Delete), ex);
                throw new FaultException(ex.Message);
            }
        }

        public CreateDocumentResponse CreateDocumentFromTemplate(CreateDocumentRequest model)
        {
            logger.Debug(nameof(CreateDocumentFromTemplate) + "([" + this.UserName + "]" + nameof(model) + ": " + model.ToStringEx());

            try
            {
                // CurrentUser is read inside the try, so a failure resolving it is logged and
                // faulted like a failure in the service call; the whole user object, not just the
                // name, is passed on.
                var user = this.CurrentUser;

                // Blocks until creation completes. Failures come out as the original
                // exception and are caught below.
                var response = Task.Run(() => this.ServiceClient.CreateFromDocTemplate(model, user)).GetAwaiter().GetResult();

                logger.Debug(nameof(CreateDocumentFromTemplate) + ": Создание документа по шаблону завершено (" + response.ToStringEx() + ")");

                return response;

            }
            catch (Exception ex)
            {
                logger.Error(nameof(CreateDocumentFromTemplate), ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Forwards the request to ReplacePlaceholders unchanged and returns its response; no
        /// caller identity is attached to the call.
        /// </summary>
        public ReplacePlaceholdersResponse GetPlaceholders(ReplacePlaceholderRequest model)
        {
            logger.Debug(nameof(GetPlaceholders) + "([" + this.UserName + "]" + nameof(model) + ": " + model.ToStringEx());

            try
            {
                // Blocks until the replacement completes. Failures come out as the original
                // exception and are caught below.
                var response = Task.Run(() => this.ServiceClient.ReplacePlaceholders(model)).GetAwaiter().GetResult();

                logger.Debug(nameof(GetPlaceholders) + ": Получение плейсхолдеров завершено (" + response.ToStringEx() + ")");

                return response;
            }
            catch (Exception ex)
            {
                logger.Error(nameof(GetPlaceholders), ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// The template name and the request go to ReplacePlaceholderValue; this method's log line,
        /// unlike the others, omits the caller name.
        /// </summary>
        public ReplaceDocumentNameResponse GetReplacedDocumentName(string templateName, ReplacePlaceholderRequest model)
        {
            logger.Debug(nameof(GetReplacedDocumentName) + "(" + templateName.ToStringEx() + ", " + model.ToStringEx() + ")");

            try
            {
                // Blocks until the value is built. Failures come out as the original
                // exception and are caught below.
                var response = Task.Run(() => this.ServiceClient.ReplacePlaceholderValue(templateName, model)).GetAwaiter().GetResult();

                logger.Debug(nameof(GetReplacedDocumentName) + ": Получение плейсхолдеров завершено (" + response.ToStringEx() + ")");

                return response;
            }
            catch (Exception ex)
            {
                logger.Error(nameof(GetReplacedDocumentName), ex);
                throw new FaultException(ex.Message);
            }
        }
    }
}
