/*
 * Collects, as compile-time constants, the JSON key names of message envelopes, headers and
 * file-transfer fields, the return codes that replies are compared against, and a few transfer
 * settings. const values are copied into each assembly that uses them when it is compiled, so
 * changing one here takes effect there only after that assembly is rebuilt.
 */
using System;

namespace Brariza.Cobp.SDK
{
    /// <summary>
    /// 报文字段名、返回码及通讯常量
    /// </summary>
    public class Constants
    {
        //***********报文结构***********
        public const String TRAN_MESSAGE_HEAD_NAME = "Head";
        /// <summary>
        /// Head and Data are the two top-level keys of a plain message; the tests expect error
        /// replies in the same shape, for example {"Head":{...},"Data":{}}.
        /// </summary>
        public const String TRAN_MESSAGE_DATA_NAME = "Data";
        /// <summary>
        /// The Scrt_ names are the keys of the encrypted envelope. The tests put the Base64
        /// AES-encrypted Head/Data JSON under Scrt_Data and the encrypted signature under Scrt_Sgn,
        /// and expect a reply without them to be refused with SDK0200011.
        /// </summary>
        public const String SCRT_TRAN_MESSAGE_DATA_NAME = "Scrt_Data";
        public const String SCRT_TRAN_MESSAGE_KEY_NAME = "Scrt_Key";
        public const String SCRT_TRAN_MESSAGE_SGN_NAME = "Scrt_Sgn";

        //***********开发者认证***********
        public const String CNTRSGNWRKSCRTKEY = "CNTRSGNWRKSCRTKEY";
        public const String SYNCWRKSCRTKEY = "SYNCWRKSCRTKEY";
        public const String TOKEN_FIELD_NAME = "token";
        public const String TOKEN_EXPIREIN = "expirein";

        //***********报文头字段***********
        public const String APP_Key = "APP_Key";
        /// <summary>
        /// These values are matched as exact JSON keys; the tests read Txn_Rsp_Cd_Dsc, Txn_Rsp_Inf
        /// and Sys_Evt_Trace_Id from a reply's Head through these constants.
        /// </summary>
        public const String APP_Token = "APP_Token";
        public const String IP_Adr = "IP_Adr";
        public const String MAC_Adr = "MAC_Adr";
        public const String Eqmt_ID_No = "Eqmt_ID_No";
        public const String Txn_ModDsc = "Txn_ModDsc";
        public const String URI = "URI";
        public const String API_VNo = "API_VNo";
        public const String Mrch_ID = "Mrch_ID";
        public const String RcvPrt_AccNo = "RcvPrt_AccNo";
        public const String PD_VNo = "PD_VNo";
        public const String Pyr_AccNo = "Pyr_AccNo";
        public const String RcvPy_Amt = "RcvPy_Amt";
        public const String Rqs_Jrnl_No = "Rqs_Jrnl_No";
        public const String Rsp_Dt = "Rsp_Dt";
        public const String Rsp_Tm = "Rsp_Tm";
        public const String Sys_Evt_Trace_Id = "Sys_Evt_Trace_Id";
        public const String Txn_Rsp_Cd_Dsc = "Txn_Rsp_Cd_Dsc";
        public const String Txn_Rsp_Inf = "Txn_Rsp_Inf";
        public const String SYS_RESP_CODE = "SYS_RESP_CODE";
        public const String SYS_RESP_DESC = "SYS_RESP_DESC";
        /// <summary>
        /// When a refused authentication carries ERR_DESCRIPTION, the tests expect the error
        /// reply's Txn_Rsp_Inf to be the exception message followed by "@", that description and
        /// "@". Without it, the tests expect the bare message.
        /// </summary>
        public const String ERR_DESCRIPTION = "ERR_DESCRIPTION";

        //***********文件传输字段***********
        public const String File_Name = "File_Name";
        public const String File_Type = "File_Type";
        public const String File_MD5 = "File_MD5";
        public const String File_Size = "File_Size";
        public const String File_Request_Type = "File_Request_Type";
        public const String File_Option = "File_Option";
        public const String File_Encryption = "File_Encryption";
        public const String File_ID = "File_ID";
        public const String Auth_Code = "Auth_Code";
        public const String Session_Id = "Session_Id";
        /// <summary>
        /// Blocks are numbered from 1. A 2500-byte file in 1024-byte blocks has blocks 1, 2 and 3,
        /// and the last one holds 452 bytes.
        /// </summary>
        public const String Block_Index = "Block_Index";
        public const String Block_Size = "Block_Size";
        /// <summary>
        /// The failed block numbers come back as a bracketed list. The tests expect "[4,5]" when
        /// blocks 4 and 5 fail and "[]" when none do.
        /// </summary>
        public const String Failed_Block_List = "Failed_Block_List";
        public const String File_Download_Status = "File_Download_Status";
        public const String File_Path = "File_Path";

        //***********返回码***********
        /// <summary>网关处理成功</summary>
        public const String SUCC_CODE = "000000";
        /// <summary>文件服务业务成功</summary>
        public const String BUSSNIESS_SUCC_CODE = "00000000";
        /// <summary>开发者认证成功</summary>
        public const String OAUTH_SUCC_COEE = "100000";
        /// <summary>token即将失效，需重新认证</summary>
        public const String TOKEN_NEAR_INVALID_ER_CODE = "200001";
        /// <summary>超过开通限制</summary>
        public const String OVER_LITMITATION = "300001";
        /// <summary>分片下载失败（分片保存成功为"00"）</summary>
        public const String DOWNLOAD_ERROR_CODE = "99";

        //***********通讯***********
        /// <summary>与HttpStatusCode的名称比较</summary>
        public const String BLOCK_SUCCESS_STATUS = "OK";
        /// <summary>
        /// Return codes are compared as strings, so the number of digits matters: the six-digit
        /// gateway code "000000" is not equal to the eight-digit "00000000".
        /// </summary>
        public const String BLOCK_SUCCESS = "SUCCESS";
        public const String BLOCK_FAILED = "FAILED";
        public const String CONTENT_TYPE = "Content-Type";
        public const String CONTENT_JSON = "application/json";
        public const String ENCODING_UTF8 = "UTF-8";

        /// <summary>分片数达到此值时，失败容忍数取分片数的30%</summary>
        public const int MAX_UPLOAD_FALUT_NUM = 10;
        /// <summary>未指定另存文件名；含NUL字符，不会与真实文件名相同</summary>
        public const String UNDEFINED_FILE_NAME = "\0UNDEFINED_FILE_NAME";
        /// <summary>源安全节点号，交易流水号的前缀</summary>
        public const String Safe_Node_Num = "101";
    }
}
