/*
 * Login result with an invalid-credentials flag, the user and the installation summary info.
 */
using RalsaZo.Models.Configuration;
using RalsaZo.Models.Sync;

namespace CyraRel.Models
{
    public class LogInResponse : BaseResponse
    {
        public bool InvalidUserOrPassword { get; set; }
        public User User { get; set; }
        public InstallSummaryInfo InstallSummaryInfo { get; set; }
    }
}
