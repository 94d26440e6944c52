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

        public string SystemName { get; }

        public static RegionEndpoint GetBySystemName(string systemName)
        {
            if (string.IsNullOrEmpty(systemName))
                throw new ArgumentNullException(nameof(systemName));
            return new RegionEndpoint(systemName);
        }

        public override string ToString() => SystemName;
    }
}

namespace Amazon.Runtime
{
    public abstract class AWSCredentials { }

    public class BasicAWSCredentials : AWSCredentials
    {
        public BasicAWSCredentials(string accessKey, string secretKey)
        {
            if (string.IsNullOrEmpty(accessKey))
                throw new ArgumentException("AccessKey is required.", nameof(accessKey));
        }
    }

    /// <summary>A string-valued constant of the service API, as the SDK names its enumerations.</summary>
    public class ConstantClass : IEquatable<ConstantClass>
    {
        protected ConstantClass(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public override string ToString() => Value;
        public bool Equals(ConstantClass other) => other != null && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ConstantClass);
        public override int GetHashCode() => Value == null ? 0 : Value.GetHashCode();

        public static implicit operator string(ConstantClass value) => value?.Value;
    }

    public class AmazonServiceException : Exception
    {
        public AmazonServiceException(string message, Exception innerException) : base(message, innerException) { }
    }
}
