/*
 * Replaces the Swagger document's tag list with a fixed set of tags, one per controller, each with
 * a Russian description, and sorts the set by tag name. The set is chosen by document title: the
 * administration controllers for an "Administration API" document, the main API controllers for
 * any other. It then rebuilds the path map in sorted key order. Tag names come from GetTagName, so
 * the admin and main sets produce the same string for controllers with the same short class name.
 */
using inPoint.Core.AdminAPI.Notifications;
using inPoint.Core.API.Calendar;
using inPoint.Core.API.Custom;
using inPoint.Core.API.Docs;
using inPoint.Core.API.Folders;
using inPoint.Core.API.Formats;
using inPoint.Core.API.Groups;
using inPoint.Core.API.Health;
using inPoint.Core.API.Jobs;
using inPoint.Core.API.Links;
using inPoint.Core.API.Notes;
using inPoint.Core.API.Reminders;
using inPoint.Core.API.Rights;
using inPoint.Core.API.Search;
using inPoint.Core.API.Settings;
using inPoint.Core.API.Templates;
using inPoint.Core.API.Users;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.SwaggerGen;
using Microsoft.OpenApi.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace inPoint.Core.API.Swagger
{
	/// <summary>
	/// Swagger document tags generator
	/// </summary>
	public class ControllerDescriptionDocumentFilter : IDocumentFilter
	{
		/// <summary>
		/// Swashbuckle calls this once per generated document. A null document is left as it is,
		/// and an existing tag list is replaced rather than merged.
		/// </summary>
		public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
		{
			if (swaggerDoc != null)
			{
				//Tags
				if (swaggerDoc.Info.Title.StartsWith("Administration API", StringComparison.OrdinalIgnoreCase))
				{
					// The title is matched by a case-insensitive prefix, so "administration api
					// v2" also picks this set. These types are written with full namespaces
					// because the short names imported above refer to the main API controllers.
					swaggerDoc.Tags = new List<OpenApiTag>()
					{
						new OpenApiTag { Name = this.GetTagName<inPoint.Core.AdminAPI.Users.UsersController>(), Description = "Пользователи" },
						new OpenApiTag { Name = this.GetTagName<inPoint.Core.AdminAPI.Users.GroupsController>(), Description = "Группы пользователей" },
						new OpenApiTag { Name = this.GetTagName<NotificationsController>(), Description = "Уведомления" },
						new OpenApiTag { Name = this.GetTagName<inPoint.Core.AdminAPI.Docs.DocsController>(), Description = "Документы" },
						new OpenApiTag { Name = this.GetTagName<inPoint.Core.AdminAPI.Settings.SettingsController>(), Description = "Настройки приложения" },
					}.OrderBy(t => t.Name)
					.ToList();
				}
				else
				{
					// DocsController, UsersController, GroupsController and SettingsController
					// here give the same tag names ("Docs", "Users", "Groups", "Settings") as
					// their admin counterparts.
					swaggerDoc.Tags = new List<OpenApiTag>()
					{
						new OpenApiTag { Name = this.GetTagName<SearchController>(), Description = "Поиск документов по фразе или формату" },
						new OpenApiTag { Name = this.GetTagName<CustomController>(), Description = "Простые объекты" },
						new OpenApiTag { Name = this.GetTagName<DocsController>(), Description = "Документы" },
						new OpenApiTag { Name = this.GetTagName<FoldersController>(), Description = "Папки" },
						new OpenApiTag { Name = this.GetTagName<GroupsController>(), Description = "Группы пользователей" },
						new OpenApiTag { Name = this.GetTagName<JobsController>(), Description = "Задачи" },
						new OpenApiTag { Name = this.GetTagName<LinksController>(), Description = "Ссылки" },
						new OpenApiTag { Name = this.GetTagName<RightsController>(), Description = "Права доступа" },
						new OpenApiTag { Name = this.GetTagName<UsersController>(), Description = "Пользователи" },
						new OpenApiTag { Name = this.GetTagName<FormatsController>(), Description = "Форматы" },
						new OpenApiTag { Name = this.GetTagName<TemplatesController>(), Description = "Шаблоны" },
						new OpenApiTag { Name = this.GetTagName<HealthController>(), Description = "Информация о работоспособности сервиса" },
						new OpenApiTag { Name = this.GetTagName<RemindersController>(), Description = "Напоминания" },
						new OpenApiTag { Name = this.GetTagName<CalendarsController>(), Description = "Календари" },
						new OpenApiTag { Name = this.GetTagName<SettingsController>(), Description = "Настройки приложения" },
						new OpenApiTag { Name = this.GetTagName<NotesController>(), Description = "Сведения" },
					}.OrderBy(t => t.Name)
					.ToList();
				}

				//Paths
				var paths = swaggerDoc.Paths
										.OrderBy(t => t.Key)
										.ToList();
				// The paths are copied into a fresh OpenApiPaths in ascending key order under the
				// default string comparer, so "/api/docs" comes before "/api/folders".
				swaggerDoc.Paths = new OpenApiPaths();
				foreach (var path in paths)
				{
					// Keys come from the existing dictionary, so they are already unique and Add
					// cannot hit a duplicate here.
					swaggerDoc.Paths.Add(path.Key, path.Value);
				}
			}
		}

		/// <summary>
		/// Every occurrence of "Controller" is removed, not just the suffix. For example,
		/// NotificationsController becomes "Notifications". The constraint limits T to controller
		/// types.
		/// </summary>
		private string GetTagName<T>() where T : ControllerBase => typeof(T).Name.Replace("Controller", "");
	}
}
