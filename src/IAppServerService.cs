[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmRcefaWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
public interface IAppServerService {
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRcefaWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmRcefaWCF/AS_ApplyUpdatesResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRcefaWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmRcefaWCF/AS_GetRecordsResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRcefaWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmRcefaWCF/AS_DataRequestResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    object AS_DataRequest(string ProviderName, object[] Data);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRcefaWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmRcefaWCF/AS_GetProviderNamesResponse")]
    object AS_GetProviderNames();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRcefaWCF/AS_GetParams", ReplyAction="http://kactus/IKNmRcefaWCF/AS_GetParamsResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    object AS_GetParams(string ProviderName, ref object OwnerData);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRcefaWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmRcefaWCF/AS_RowRequestResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRcefaWCF/AS_Execute", ReplyAction="http://kactus/IKNmRcefaWCF/AS_ExecuteResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRcefaWCF/ProgramLogin", ReplyAction="http://kactus/IKNmRcefaWCF/ProgramLoginResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRcefaWCF/Generic", ReplyAction="http://kactus/IKNmRcefaWCF/GenericResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    int Generic(object[] pDataIN, out object[] pDataOUT);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRcefaWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmRcefaWCF/BuscarFechaServidorResponse")]
    System.DateTime BuscarFechaServidor();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRcefaWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmRcefaWCF/ActualizarSalidasResponse")]
    void ActualizarSalidas(string pStCodProg);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRcefaWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmRcefaWCF/BuscarPathProgramaArregloResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRcefaWCF/GenerarRMT", ReplyAction="http://kactus/IKNmRcefaWCF/GenerarRMTResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    int GenerarRMT(object[] pDataIN);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRcefaWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmRcefaWCF/AsignaEmpresaResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    void AsignaEmpresa(object[] pDataIN);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmRcefaWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmRcefaWCF/EjecutarSQLResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
}
