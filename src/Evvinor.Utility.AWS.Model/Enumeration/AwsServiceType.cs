/*
 * Byte-backed list of AWS services numbered upward from 1: CloudFront is 1, SimpleQueueService 11.
 */
namespace Evvinor.Utility.AWS.Model.Enumeration
{
    public enum AwsServiceType : byte
    {
        CloudFront = 0x01,
        EC2,
        EBS,
        ElasticBeanstalk,
        ElastiCache,
        IAM,
        RDS,
        Route53,
        S3,
        SimpleEmailService,
        SimpleQueueService,
    }
}
