/*
 * Exposes an admin-only POST endpoint that takes an email request body and passes each field to
 * the notification service, returning that service's Guid result with 200 OK. The html flag
 * chooses between the HTML and plain-text send calls. The request DTO fills in the sender name and
 * address from notification configuration, the source "AdminAPI", normal priority and a minimum
 * delivery time, so callers may leave those out.
 */
using System;
using System.ComponentModel.DataAnnotations;
using inPoint.Core.AdminAPI.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Ixvavik.Notification;

namespace inPoint.Core.AdminAPI.Notifications
{
    [AdminApiAuthorize]
    [ApiController]
    [Route("admin/v{version:apiVersion}/notifications")]
    [Produces("application/json+hateoas", "application/json")]
    public class NotificationsController : Controller
    {
        private readonly ILogger<NotificationsController> logger;

        public NotificationsController(ILogger<NotificationsController> logger)
        {
            this.logger = logger;
        }

        [HttpPost(Name = "SendEmail")]
        public ActionResult<Guid> SendEmail([FromBody] SendEmailRequestDTO dto)
        {
            // html defaults to true, so a request body that leaves it out is sent through the HTML
            // call.
            if (dto.html)
            {
                return Ok(Ixvavik.Notification.Services.SendEmailAsHtml(dto.senderName, dto.senderAddress, dto.source, dto.recipientId, dto.recipientName, dto.recipientAddress,
                                                                     dto.subject, dto.body, dto.priority, dto.delivery));
            }
            return Ok(Ixvavik.Notification.Services.SendEmailAsText(dto.senderName, dto.senderAddress, dto.source, dto.recipientId, dto.recipientName, dto.recipientAddress,
                                                                 dto.subject, dto.body, dto.priority, dto.delivery));
        }
    }

    public class SendEmailRequestDTO
    {
        [Required(AllowEmptyStrings = true)]
        public bool html { get; set; } = true;

        [MaxLength(30)]
        [Required]
        public string senderName { get; set; } = NotificationConfigurationManager.SMTPSenderName;
        [MaxLength(255)]
        [Required]
        public string senderAddress { get; set; } = NotificationConfigurationManager.SMTPSender;
        [MaxLength(255)]
        [Required]
        public string source { get; set; } = "AdminAPI";

        /// <summary>
        /// recipientId, recipientAddress and body are Required without AllowEmptyStrings, so an
        /// empty string fails model validation, and [ApiController] then returns a 400 before this
        /// action runs.
        /// </summary>
        [MaxLength(128)]
        [Required]
        public string recipientId { get; set; }
        [MaxLength(128)]
        [Required(AllowEmptyStrings = true)]
        public string recipientName { get; set; }
        [MaxLength(255)]
        [Required]
        public string recipientAddress { get; set; }
        [MaxLength(1000)]
        [Required(AllowEmptyStrings = true)]
        public string subject { get; set; }
        /// <summary>
        /// MaxLength limits are checked during model binding, so an 8001-character body is rejected
        /// before it reaches the notification service.
        /// </summary>
        [MaxLength(8000)]
        [Required]
        public string body { get; set; }
        // volitelne
        [Required(AllowEmptyStrings = true)]
        public Priority priority { get; set; } = Priority.Normal;
        [Required(AllowEmptyStrings = true)]
        public DateTime delivery { get; set; } = DateTime.MinValue;
    }
}
