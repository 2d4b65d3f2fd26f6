namespace KBiRexlaBD.ServiceReference {

    /// <summary>

    /// Servicio Rexla

    /// </summary>

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]

    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKBiRexlaWCF", SessionMode=System.ServiceModel.SessionMode.Required)]

    public interface IKBiRexlaWCF {

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiRexlaWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKBiRexlaWCF/AS_ApplyUpdatesResponse")]

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]

        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount

                , ref object OwnerData);

        

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiRexlaWCF/AS_GetRecords", ReplyAction="http://kactus/IKBiRexlaWCF/AS_GetRecordsResponse")]

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]

        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText

                , ref object[] Params, ref object OwnerData);

        

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiRexlaWCF/AS_DataRequest", ReplyAction="http://kactus/IKBiRexlaWCF/AS_DataRequestResponse")]

        object AS_DataRequest(string ProviderName, object[] Data);

        

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiRexlaWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKBiRexlaWCF/AS_GetProviderNamesResponse")]

        object AS_GetProviderNames();

        

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiRexlaWCF/AS_GetParams", ReplyAction="http://kactus/IKBiRexlaWCF/AS_GetParamsResponse")]

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]

        object AS_GetParams(string ProviderName, ref object OwnerData);

        

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiRexlaWCF/AS_RowRequest", ReplyAction="http://kactus/IKBiRexlaWCF/AS_RowRequestResponse")]

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]

        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiRexlaWCF/AS_Execute", ReplyAction="http://kactus/IKBiRexlaWCF/AS_ExecuteResponse")]

        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiRexlaWCF/ProgramLogin", ReplyAction="http://kactus/IKBiRexlaWCF/ProgramLoginResponse")]

        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiRexlaWCF/Generic", ReplyAction="http://kactus/IKBiRexlaWCF/GenericResponse")]

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]

        int Generic(object[] pDataIN, out object[] pDataOUT);

        

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiRexlaWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKBiRexlaWCF/BuscarFechaServidorResponse")]

        System.DateTime BuscarFechaServidor();

        

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiRexlaWCF/ActualizarSalidas", ReplyAction="http://kactus/IKBiRexlaWCF/ActualizarSalidasResponse")]

        void ActualizarSalidas(string pStCodProg);

        

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiRexlaWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKBiRexlaWCF/BuscarPathProgramaArregloResponse")]

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]

        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiRexlaWCF/GenerarRMT", ReplyAction="http://kactus/IKBiRexlaWCF/GenerarRMTResponse")]

        int GenerarRMT(object[] pDataIN);

        

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiRexlaWCF/AsignaEmpresa", ReplyAction="http://kactus/IKBiRexlaWCF/AsignaEmpresaResponse")]

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]

        void AsignaEmpresa(object[] pDataIN);

        

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiRexlaWCF/EjecutarSQL", ReplyAction="http://kactus/IKBiRexlaWCF/EjecutarSQLResponse")]

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]

        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

    }

}
