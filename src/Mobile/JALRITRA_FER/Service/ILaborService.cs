/*
 * WCF contract with three operations that take positional object arrays and return strings;
 * WorkLeave also takes image bytes.
 */
using System.ServiceModel;

namespace Service
{
    [ServiceContract]
    public interface ILaborService
    {
        [OperationContract]
        string GetUser(object[] values);

        /// <summary>
        /// 근로시간등록
        /// </summary>
        [OperationContract]
        string WorkLeave(byte[] img, object[] values);

        [OperationContract]
        string GetLaborState(object[] values);
    }
}
