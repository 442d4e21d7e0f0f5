/*
 * Contract for an asynchronous privacy-policy link step that returns no value.
 */
using System.Threading.Tasks;

namespace elraLor.Services
{
    public interface IPrivacyPolicyService
    {
        Task GetPrivacyPolicyLink();
    }
}
