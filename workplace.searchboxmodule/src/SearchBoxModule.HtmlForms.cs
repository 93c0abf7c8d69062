using System;
using System.Resources;
using System.Reflection;
using System.Collections;
using System.Text;
using log4net;
using workplace.plugin;

using Nornenia.API;
using Nornenia.Common;
using SearchBoxCommon;
using HierarchyCommon;
using HierarchyModule;
using wpcommon;
using wpcommon.communication;

namespace workplace.searchboxmodule
{
	public partial class SearchBoxModule : IModuleProcessing, IModuleModel
	{
        public void SaveSearchFormControls(int sfID, SearchFormControls searchFormControls, string html, NorneniaUser newOwner)
        {
            _dataaccess.SaveSearchFormControls(sfID, searchFormControls, html, newOwner);
        }

        public void UpdateHTMLSearchForm(int sfID, string html)
        {
            _dataaccess.UpdateHTMLSearchForm(sfID, html);
        }

        public string GetHtmlFormTemplate(int sfID)
        {
            string html = "";
            SearchForm sf = _dataaccess.GetSearchForm(sfID);
            if (sf != null)
            {
                html = sf.HtmlSearchForm;
            }
            else
            {
                // An unknown id is an error here, not an empty template.
                throw new GetHtmlFormTemplateException(this, sfID);
            }
            return html;
        }

        /// <summary>
        /// Devuelve el html correspondiente a pintar un formulario de busqueda.
        /// Si el formulario asociado al repositorio no existe utiliza el formato
        /// de resultado asociado al nivel.
        /// </summary>
        /// <param name="formType">Tipo de formulario</param>
		internal string GetHtmlForm(NorneniaUserId norneniaUserId, int hierarchyId, int repositoryId, int levelId, FormType2 formType, bool emptyForm, out string formInternalId)
		{
			return GetHtmlForm (norneniaUserId, hierarchyId, repositoryId, levelId, formType, emptyForm, false, false, out formInternalId);
		}

		/// <summary>
		/// Devuelve el html correspondiente a pintar un formulario de busqueda.
		/// Si no se fuerza el formato de resultado y el repositorio tiene un formulario
		/// asociado devuelve dicho formulario; en otro caso utiliza el formato
		/// de resultado asociado al nivel.
		/// </summary>
		internal string GetHtmlForm(NorneniaUserId norneniaUserId, int hierarchyId, int repositoryId, int levelId, FormType2 formType, bool emptyForm, bool forceResultFormat, bool moreDocs, out string formInternalId)
		{
			formInternalId = null;

			try
			{
				// With neither a repository nor a level there is nothing to draw, so an empty
				// string is returned before any service is touched.
				if (repositoryId == 0 && levelId == 0)
				{
					return "";
				}

				HierarchyModule.Services services = HierarchyModule.HierarchyModule.GetServices();
				HierarchyCommon.Repository repository = services.GetRepository(repositoryId, false);

				if (repository != null)
				{
					// The icon strings come from the assembly's resources under this type's
					// namespace; the four keys are handed to every form builder as a Hashtable.
					ResourceManager rm = new ResourceManager(this.GetType().Namespace + "." + Constants.RESOURCE_NAME, Assembly.GetAssembly(this.GetType()));
					Hashtable hashImages = new Hashtable();
					hashImages.Add(Constants.ADD_ICON_NAME, rm.GetString(Constants.ADD_ICON_NAME));
					hashImages.Add(Constants.MODIFY_ICON_NAME, rm.GetString(Constants.MODIFY_ICON_NAME));
					hashImages.Add(Constants.DELETE_ICON_NAME, rm.GetString(Constants.DELETE_ICON_NAME));
					hashImages.Add(Constants.COPY_ICON_NAME, rm.GetString(Constants.COPY_ICON_NAME));

					SearchForm sf = null;
					// When forceResultFormat is true the stored form is skipped, so the level's
					// result format is always used even if the repository has a form.
					if (!forceResultFormat)
					{
						sf = _dataaccess.GetFormForRepository(repositoryId, formType);
					}

					//Si tiene formulario asociado devolvemos el html de dicho formulario
					if (sf != null)
					{
						formInternalId = sf.InternalID;
						return GetHtmlForm(norneniaUserId, sf, emptyForm, hashImages, moreDocs);
					}

					// Backup forms never fall back to a result format, and neither does a call
					// with levelId 0; both reach the empty return below.
					if (formType != FormType2.SearchFormBackup && levelId != 0)
					{
						//Obtenemos el formato de resultado asociado al nivel
						HierarchyCommon.HierarchyLevelInfo hli = (HierarchyCommon.HierarchyLevelInfo)services.GetHierarchyLevel(hierarchyId, levelId);
						// The cast assumes GetHierarchyLevel returns a HierarchyLevelInfo; a level
						// that exists but has no result format is an error, not an empty form.
						ResultFormat3 resultFormat = hli.ResultFormat;

						if (resultFormat == null)
						{
							throw new NotDefResultFormatForLevelException(this, levelId);
						}

						// Built in two passes over the same result format: the main fields first
						// (subEntities false), then the sub-entity rows, which alone receive
						// moreDocs.
						string body = GetHtmlForm(services, norneniaUserId, repository, resultFormat, emptyForm, false, hashImages);
						string subEntities = GetHtmlForm(services, norneniaUserId, repository, resultFormat, emptyForm, true, hashImages, moreDocs);
						// Both fragments are wrapped in one table with id 'tablaPrincipal'; the
						// body must come before the sub-entities so the rows keep their order.
						string html = "<table id='tablaPrincipal' width='100%' border=0 cellspacing=0 cellpadding=0> " + body + subEntities + "</table>";
						return html;
					}
				}
				// Also reached when the repository does not exist, so a missing repository yields
				// an empty form rather than an error.
				return "";
			}
			catch (Exception e)
			{
				Logger.Log.Error("Error al obtener el formulario.", e);
				throw new GetHtmlFormException();
			}
		}

		public string GetHtmlForm(NorneniaUserId norneniaUserId, int repositoryID, FormType2 formType, bool emptyForm, out string formInternalId)
		{
			// This overload always allows the result format fallback and never asks for more
			// documents.
			return GetHtmlForm (norneniaUserId, repositoryID, formType, emptyForm, true, false, out formInternalId);
		}

        /// <summary>
        /// Pinta el formulario en funcion del formtype, moredocs, emptyform y useResultFormat
        /// </summary>
		public string GetHtmlForm(NorneniaUserId norneniaUserId, int repositoryID, FormType2 formType, bool emptyForm, bool useResultFormat, bool moreDocs, out string formInternalId)
        {
            formInternalId = null;

            try
            {
                if (repositoryID != 0)
                {
                    HierarchyModule.Services services = HierarchyModule.HierarchyModule.GetServices();
                    HierarchyCommon.Repository repository = services.GetRepository(repositoryID, false);
                    if (repository == null)
                    {
                        return "";
                    }

                    // Comprobamos si no hay classificaion y esta definida la opcion
                    // conf.showClassification=false no haremos nada y devolveremos una cadena vacia.
					if (!repository.showClassification && formType == FormType2.SearchFormMask)
                    {
                        return "";
                    }

                    //Comprobamos si el repositorio tiene un formulario asociado.
                    SearchForm sf = _dataaccess.GetFormForRepository(repositoryID, formType);

                    ResourceManager rm = new ResourceManager(this.GetType().Namespace + "." + Constants.RESOURCE_NAME, Assembly.GetAssembly(this.GetType()));
					Hashtable hashImages = new Hashtable();
					hashImages.Add(Constants.ADD_ICON_NAME, rm.GetString(Constants.ADD_ICON_NAME));
					hashImages.Add(Constants.MODIFY_ICON_NAME, rm.GetString(Constants.MODIFY_ICON_NAME));
					hashImages.Add(Constants.DELETE_ICON_NAME, rm.GetString(Constants.DELETE_ICON_NAME));
					hashImages.Add(Constants.COPY_ICON_NAME, rm.GetString(Constants.COPY_ICON_NAME));

                    //Si tiene formulario asociado devolvemos el html de dicho formulario
                    if (sf != null)
                    {
                        formInternalId = sf.InternalID;
						// moreDocs is not passed for a stored form, so it only affects forms built
						// from a result format.
						return GetHtmlForm(norneniaUserId, sf, emptyForm, hashImages);
                    }
                    else
                        //Si no tiene formulario asociado al repositorio y formType != 2 pintamos el formato de resultado
                        if (sf == null && useResultFormat == true)
                        {
                            if (formType != FormType2.SearchFormBackup)
                            {
                                //Obtenemos el formato de resultado asociado al repositorio
                                ResultFormat3 resultFormat = repository.resultFormat;

                                // A repository without a result format is reported through
                                // NotDefResultFormatForRepItemException, which the catch below
                                // turns into GetHtmlFormException.
                                if (resultFormat == null)
                                {
                                    throw new NotDefResultFormatForRepItemException(this, repositoryID);
                                }

                                string body = GetHtmlForm(services, norneniaUserId, repository, resultFormat, emptyForm, false, hashImages);
                                string subEntities = GetHtmlForm(services, norneniaUserId, repository, resultFormat, emptyForm, true, hashImages, moreDocs);
                                string html = "<table id='tablaPrincipal' width='100%' border=0 cellspacing=0 cellpadding=0> " + body + subEntities + "</table>";
                                return html;
                            }
                        }
                        else
                        {
                            return "";
                        }
                }
                return "";
            }
            catch (Exception e)
            {
                Logger.Log.Error("Error al obtener el formulario.", e);
                throw new GetHtmlFormException();
            }
        }

		/// <summary>
		/// Shortcut that builds a result format fragment with moreDocs false.
		/// </summary>
		private string GetHtmlForm(HierarchyModule.Services services, NorneniaUserId norneniaUserId, HierarchyCommon.Repository repository, ResultFormat3 resultFormat, bool emptyForm, bool subEntities, Hashtable hashImages)
		{
			return GetHtmlForm (services, norneniaUserId, repository, resultFormat, emptyForm, subEntities, hashImages, false);
		}
    }
}
