using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KNmIcaltBD.ServiceReference
{
    [ServiceContract(Namespace = "http://kactus", SessionMode = SessionMode.Required, ConfigurationName = "ServiceReference.IKNmIcaltWCF")]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public interface IKNmIcaltWCF
    {
        [OperationContract(Action = "http://kactus/IKNmIcaltWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmIcaltWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmIcaltWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmIcaltWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmIcaltWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmIcaltWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmIcaltWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmIcaltWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmIcaltWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmIcaltWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmIcaltWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmIcaltWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmIcaltWCF/AS_Execute", ReplyAction = "http://kactus/IKNmIcaltWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmIcaltWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmIcaltWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmIcaltWCF/Generic", ReplyAction = "http://kactus/IKNmIcaltWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmIcaltWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmIcaltWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmIcaltWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmIcaltWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmIcaltWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmIcaltWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmIcaltWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmIcaltWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmIcaltWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmIcaltWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmIcaltWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmIcaltWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
