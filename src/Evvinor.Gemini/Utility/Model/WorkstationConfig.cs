using Evvinor.Utility.AWS.Model.Basic;
using Evvinor.Utility.Security.Utility;

namespace Evvinor.Gemini.Utility.Model
{
    /// <summary>
    /// Objeto para vincular as configurações do ambiente utilizado na estação em cada execução
    /// </summary>
    internal class WorkstationConfig
    {
        /// <summary>
        /// Bucket utilizado para transferência de arquivo da estação para a nuvem
        /// </summary>
        internal string Bucket { get; private set; }

        /// <summary>
        /// Configurações do AWS
        /// </summary>
        internal AwsConfig AwsConfig { get; private set; }

        /// <summary>
        /// Construtor vinculando as informação de uma sessão de uma estação
        /// </summary>
        /// <param name="awsCredentials">Credencial na AWS</param>
        /// <param name="bucket">Bucket utilizado para transferência de arquivo da estação para a nuvem</param>
        /// <param name="region">Região da AWS</param>
        internal WorkstationConfig(BasicCredentials awsCredentials, string bucket, string region)
        {
            // An unknown region name still yields an endpoint rather than null, so a mistyped
            // setting only fails on the first AWS call.
            Bucket = bucket;
            AwsConfig = new AwsConfig
            {
                Credentials = new Amazon.Runtime.BasicAWSCredentials(awsCredentials.UserName, awsCredentials.Password),
                Region = Amazon.RegionEndpoint.GetBySystemName(region)
            };
        }
    }
}
