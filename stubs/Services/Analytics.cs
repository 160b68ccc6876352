// Stand-in for Unity Gaming Services (Unity.Services.Analytics): events are dropped, nothing is sent; see README.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unity.Services.Analytics
{
    public interface IAnalyticsService
    {
        string PrivacyUrl { get; }

        Task<List<string>> CheckForRequiredConsents();

        void CustomData(string eventName, IDictionary<string, object> eventParams);

        void OptOut();
    }

    public static class AnalyticsService
    {
        public static IAnalyticsService Instance { get; } = new DroppingAnalyticsService();

        private class DroppingAnalyticsService : IAnalyticsService
        {
            // No service, so no privacy page of one.
            public string PrivacyUrl => string.Empty;

            // Nothing is collected, so no consent is required.
            public Task<List<string>> CheckForRequiredConsents()
            {
                return Task.FromResult(new List<string>());
            }

            public void CustomData(string eventName, IDictionary<string, object> eventParams)
            {
            }

            public void OptOut()
            {
            }
        }
    }

    public class ConsentCheckException : Exception
    {
        public string Reason { get; }
    }
}
