// Stand-in for the parts of AWSSDK.Core that the Polly client needs (Amazon, Amazon.Runtime);
// the real AWS SDK isn't served here and AWS can't be reached from here.
using System;

namespace Amazon
{
    public class RegionEndpoint
    {
        private RegionEndpoint(string systemName)
        {
            SystemName = systemName;
        }

        internal string SystemName { get; }

        public static RegionEndpoint GetBySystemName(string systemName)
        {
            if (string.IsNullOrEmpty(systemName))
                throw new ArgumentNullException(nameof(systemName));
            return new RegionEndpoint(systemName);
        }
    }
}

namespace Amazon.Runtime
{
    /// <summary>A string-valued constant of the service API, as the SDK names its enumerations.</summary>
    public class ConstantClass
    {
        protected ConstantClass(string value)
        {
            Value = value;
        }

        private string Value { get; }

        public static implicit operator string(ConstantClass value) => value?.Value;
    }

    public class AmazonServiceException : Exception
    {
        public AmazonServiceException(string message, Exception innerException) : base(message, innerException) { }
    }
}
