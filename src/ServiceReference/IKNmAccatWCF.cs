using System.ServiceModel;

namespace KNmAccatBD.ServiceReference
{
    /// <summary>
    /// defines the METHODS and PROPERTIES that the WCF service supports, PROPERTIES CANNOT BE IN WCF
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmAccatWCF", SessionMode = SessionMode.Required)]
    public interface IKNmAccatWCF
    {
        #region Midas commands
        [OperationContract(Action = "http://kactus/IKNmAccatWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmAccatWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmAccatWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmAccatWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmAccatWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmAccatWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmAccatWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmAccatWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmAccatWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmAccatWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmAccatWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmAccatWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmAccatWCF/AS_Execute", ReplyAction = "http://kactus/IKNmAccatWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        #endregion

        #region Kactus Methods

        [OperationContract(Action = "http://kactus/IKNmAccatWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmAccatWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmAccatWCF/Generic", ReplyAction = "http://kactus/IKNmAccatWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmAccatWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmAccatWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        #endregion

        [OperationContract(Action = "http://kactus/IKNmAccatWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmAccatWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmAccatWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmAccatWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmAccatWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmAccatWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmAccatWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmAccatWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmAccatWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmAccatWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
