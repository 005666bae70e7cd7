/*
 * Shows desktop notifications for one achievement, several achievements, or a copied OTP naming
 * its website, and exposes a flag saying whether desktop notifications are enabled.
 */
using System.Collections.Generic;
using ObroRia.Common;
using ObroRia.Models.Achievements;

namespace ObroRia.Services.Interfaces
{
    public interface INotificationService
    {
        bool DesktopNotificationEnabled { get; }

        void ShowAchievementNotification(AchievementDefinition achievement);

        void ShowMultiAchievementNotification(List<AchievementDefinition> achievements);

        void ShowOTPCopiedNotification(string website);
    }
}
