// Message contracts of the DataDirect service operations that the client in this folder sends and
// receives, in the form the generated parts beside it use; the service itself is not part of the program.
namespace DalleZo.Avalanche.ExtDataKitSuite.DataDirectService {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getUserId", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getUserIdRequest {
        
        /// <summary>
        /// Order=0 makes accessToken the first child of the getUserId wrapper element.
        /// Form=Unqualified writes it as a bare &lt;accessToken&gt; element with no namespace,
        /// while the wrapper itself carries the service namespace. Because XmlSerializer leaves out
        /// a null reference field unless IsNullable is set, a null token produces a wrapper with no
        /// child at all.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        
        /// <summary>
        /// The serializer needs this parameterless constructor. It creates the instance first and
        /// then fills the fields from the incoming XML, so removing it would break reading a
        /// message of this shape.
        /// </summary>
        public getUserIdRequest() {
        }

        /// <summary>
        /// Stores the token exactly as given, with no check or trimming. The client code builds the
        /// request with this constructor before handing it to the channel.
        /// </summary>
        public getUserIdRequest(string accessToken) {
            this.accessToken = accessToken;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getUserIdResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getUserIdResponse {
        
        /// <summary>
        /// The @ prefix lets the C# keyword serve as a field name. The explicit element name
        /// "return" is what the serializer matches in the reply. Because the field is an int, a
        /// reply without this element leaves it at 0, so a real 0 and a missing value look the same
        /// to the caller.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public int @return;
        
        public getUserIdResponse() {
        }

        /// <summary>
        /// Lets a reply object be built in code with the value already set, which is useful when
        /// the same contract is produced locally rather than received.
        /// </summary>
        public getUserIdResponse(int @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getProfilesByProperty", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getProfilesByPropertyRequest {
        
        /// <summary>
        /// This token is sent first (Order=0), as an unqualified element inside the
        /// getProfilesByProperty wrapper. The element order on the wire follows the Order values,
        /// not the order of the fields in this source.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        /// <summary>
        /// propertyType goes out as a single string element in second position. Its allowed values
        /// are not restricted by anything in this contract.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string propertyType;
        /// <summary>
        /// With XmlElement on an array, XmlSerializer writes one repeated &lt;propertyValues&gt;
        /// element per item, with no enclosing list element. For example, {"x","y"} becomes
        /// &lt;propertyValues&gt;x&lt;/propertyValues&gt;&lt;propertyValues&gt;y&lt;/propertyValues&gt;
        /// after propertyType. A null array and a zero-length array both produce no elements.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string[] propertyValues;
        
        /// <summary>
        /// This empty constructor is the one the serializer uses. Its fields stay null until they
        /// are set.
        /// </summary>
        public getProfilesByPropertyRequest() {
        }

        /// <summary>
        /// The parameters follow the same sequence as the Order values 0, 1 and 2. The array is
        /// stored by reference, so if the caller changes it before the message is written, the
        /// change shows up in what is sent.
        /// </summary>
        public getProfilesByPropertyRequest(string accessToken, string propertyType, string[] propertyValues) {
            this.accessToken = accessToken;
            this.propertyType = propertyType;
            this.propertyValues = propertyValues;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getProfilesByPropertyResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getProfilesByPropertyResponse {
        
        /// <summary>
        /// Each &lt;return&gt; element in the reply becomes one profileInfoBean, kept in the order
        /// it arrives. The elements are repeated directly under the wrapper rather than inside a
        /// list element, mirroring how the request writes its arrays.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public profileInfoBean[] @return;
        
        public getProfilesByPropertyResponse() {
        }

        /// <summary>
        /// The array passed in is kept as is, not copied.
        /// </summary>
        public getProfilesByPropertyResponse(profileInfoBean[] @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="writeData", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class writeDataRequest {
        
        /// <summary>
        /// writeData identifies the caller with loginId, password and clientName in the first three
        /// positions (Order 0 to 2) instead of an accessToken. This contract therefore needs no
        /// prior token call.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string loginId;
        /// <summary>
        /// The password travels as a plain string element in second position, right after loginId,
        /// and this contract does nothing to transform it.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string password;
        /// <summary>
        /// clientName completes the three credential fields. Any one that is left null is simply
        /// omitted from the body.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string clientName;
        /// <summary>
        /// request is a complex writeRequest written as a nested &lt;request&gt; element in fourth
        /// position. Its children are laid out by that type's own serialization attributes, not by
        /// anything in this class.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public writeRequest request;
        
        /// <summary>
        /// The serializer uses this constructor when it reads a message of this shape. Client code
        /// normally uses the four-argument overload.
        /// </summary>
        public writeDataRequest() {
        }

        /// <summary>
        /// The arguments line up with Order 0 to 3. The writeRequest object is held by reference,
        /// so the caller keeps sharing it with this message.
        /// </summary>
        public writeDataRequest(string loginId, string password, string clientName, writeRequest request) {
            this.loginId = loginId;
            this.password = password;
            this.clientName = clientName;
            this.request = request;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="writeDataResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class writeDataResponse {
        
        /// <summary>
        /// The whole reply is a single writeResult object read from the &lt;return&gt; element. Its
        /// internal fields come from the writeResult type's own mapping.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public writeResult @return;
        
        /// <summary>
        /// This empty constructor is the one the serializer needs to read the writeData reply.
        /// </summary>
        public writeDataResponse() {
        }

        /// <summary>
        /// Wraps an existing writeResult without copying it.
        /// </summary>
        public writeDataResponse(writeResult @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="logout", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class logoutRequest {
        
        /// <summary>
        /// logout carries only the token, as the sole unqualified child of the logout wrapper.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        
        /// <summary>
        /// The serializer requires this constructor. Client code uses the one-argument form.
        /// </summary>
        public logoutRequest() {
        }

        /// <summary>
        /// Sets the single body member. A null argument produces an empty logout wrapper.
        /// </summary>
        public logoutRequest(string accessToken) {
            this.accessToken = accessToken;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="logoutResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class logoutResponse {
        
        
        /// <summary>
        /// logoutResponse declares no body members, so the reply is just the empty logoutResponse
        /// wrapper. A completed call gives the caller an instance that holds nothing to read.
        /// </summary>
        public logoutResponse() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getProfilesForUser", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getProfilesForUserRequest {
        
        /// <summary>
        /// The token comes first (Order=0), followed by user and filter.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        /// <summary>
        /// user is sent as a plain string. Nothing here ties it to the identity behind the token,
        /// so any such check would happen on the far side.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string user;
        /// <summary>
        /// filter is the last element (Order=2). Its syntax is not interpreted on this side, and
        /// null leaves the element out.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string filter;
        
        /// <summary>
        /// The serializer uses this constructor when reading. All three fields start null.
        /// </summary>
        public getProfilesForUserRequest() {
        }

        /// <summary>
        /// The parameter order matches the wire order: accessToken, then user, then filter.
        /// </summary>
        public getProfilesForUserRequest(string accessToken, string user, string filter) {
            this.accessToken = accessToken;
            this.user = user;
            this.filter = filter;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getProfilesForUserResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getProfilesForUserResponse {
        
        /// <summary>
        /// Unlike the profile lookups that return arrays, this reply holds a single userProfile
        /// taken from one &lt;return&gt; element. If the element is missing, the field stays null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public userProfile @return;
        
        /// <summary>
        /// The serializer needs this constructor to read getProfilesForUser replies.
        /// </summary>
        public getProfilesForUserResponse() {
        }

        /// <summary>
        /// Holds the given userProfile by reference.
        /// </summary>
        public getProfilesForUserResponse(userProfile @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getReportData", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getReportDataRequest {
        
        /// <summary>
        /// getReportData sends six members in the order token, source, report, observations, start
        /// and end date.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        /// <summary>
        /// dataSource is a plain string here. In retrieveReportInformationRequest, by contrast, a
        /// field of the same name is a complex dataSource object.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string dataSource;
        /// <summary>
        /// dataReport names the report within the source and is passed as text.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string dataReport;
        /// <summary>
        /// Each observation is written as a repeated &lt;observations&gt; element between
        /// dataReport and startDate. For example, three names give three sibling elements, and a
        /// null array writes none.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public string[] observations;
        /// <summary>
        /// startDate is a string, so whatever format the caller builds is sent unchanged. No date
        /// parsing or validation happens in this contract.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=4)]
        public string startDate;
        /// <summary>
        /// endDate is the last element (Order=5). Like startDate, it is raw text whose format is up
        /// to the caller.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=5)]
        public string endDate;
        
        /// <summary>
        /// The serializer requires this constructor.
        /// </summary>
        public getReportDataRequest() {
        }

        /// <summary>
        /// Assigns all six fields in wire order. The observations array is stored by reference, and
        /// both dates are kept as the given strings.
        /// </summary>
        public getReportDataRequest(string accessToken, string dataSource, string dataReport, string[] observations, string startDate, string endDate) {
            this.accessToken = accessToken;
            this.dataSource = dataSource;
            this.dataReport = dataReport;
            this.observations = observations;
            this.startDate = startDate;
            this.endDate = endDate;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getReportDataResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getReportDataResponse {
        
        /// <summary>
        /// The reply is one mainData object read from &lt;return&gt;. Its inner structure is
        /// defined by mainData's own mapping.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public mainData @return;
        
        /// <summary>
        /// Needed by the serializer to build the reply.
        /// </summary>
        public getReportDataResponse() {
        }

        /// <summary>
        /// Wraps an existing mainData without copying it.
        /// </summary>
        public getReportDataResponse(mainData @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="haveAccessToZEMA", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class haveAccessToZEMARequest {
        
        /// <summary>
        /// haveAccessToZEMA sends only the token, as an unqualified element inside its wrapper.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        
        /// <summary>
        /// The serializer uses this constructor when reading.
        /// </summary>
        public haveAccessToZEMARequest() {
        }

        /// <summary>
        /// Sets the only request member.
        /// </summary>
        public haveAccessToZEMARequest(string accessToken) {
            this.accessToken = accessToken;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="haveAccessToZEMAResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class haveAccessToZEMAResponse {
        
        /// <summary>
        /// A bool reply. If the &lt;return&gt; element is absent, the field keeps its default of
        /// false, which reads the same as an explicit false.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public bool @return;
        
        public haveAccessToZEMAResponse() {
        }

        /// <summary>
        /// Lets callers or tests build a reply with a chosen value.
        /// </summary>
        public haveAccessToZEMAResponse(bool @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getAccessTokenForAccount", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getAccessTokenForAccountRequest {
        
        /// <summary>
        /// getAccessTokenForAccount spells its fields userid and clientid in lower case. Element
        /// names follow the field names exactly and matching is case-sensitive, so these must stay
        /// distinct from the loginId and clientName used by other contracts.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string userid;
        /// <summary>
        /// password sits between userid and clientid (Order=1) and is sent as text.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string password;
        /// <summary>
        /// clientid is the last element. A null value omits it from the body.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string clientid;
        
        /// <summary>
        /// The serializer needs this constructor.
        /// </summary>
        public getAccessTokenForAccountRequest() {
        }

        /// <summary>
        /// The arguments follow Order 0 to 2: userid, password, clientid.
        /// </summary>
        public getAccessTokenForAccountRequest(string userid, string password, string clientid) {
            this.userid = userid;
            this.password = password;
            this.clientid = clientid;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getAccessTokenForAccountResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getAccessTokenForAccountResponse {
        
        /// <summary>
        /// The reply is a single string taken from &lt;return&gt;. It is the same type as the
        /// accessToken fields that most other requests in this file carry first, and it stays null
        /// when the element is absent.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string @return;
        
        /// <summary>
        /// Used by the serializer to read the reply.
        /// </summary>
        public getAccessTokenForAccountResponse() {
        }

        /// <summary>
        /// Sets the reply string directly.
        /// </summary>
        public getAccessTokenForAccountResponse(string @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="copyUserProfile", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class copyUserProfileRequest {
        
        /// <summary>
        /// copyUserProfile takes five members, starting with the token.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        /// <summary>
        /// fromWho names the source owner as plain text in second position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string fromWho;
        /// <summary>
        /// srcProfileName is sent third. Nothing here checks that it exists.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string srcProfileName;
        /// <summary>
        /// destProfileName is sent fourth. It may equal srcProfileName, since this contract does
        /// not compare them.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public string destProfileName;
        /// <summary>
        /// overwrite is a value type, so it is always written, even when nobody sets it. An
        /// instance made with the parameterless constructor sends false.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=4)]
        public bool overwrite;
        
        /// <summary>
        /// The serializer requires this constructor. overwrite defaults to false here.
        /// </summary>
        public copyUserProfileRequest() {
        }

        /// <summary>
        /// The parameter order follows the wire order, ending with the overwrite flag.
        /// </summary>
        public copyUserProfileRequest(string accessToken, string fromWho, string srcProfileName, string destProfileName, bool overwrite) {
            this.accessToken = accessToken;
            this.fromWho = fromWho;
            this.srcProfileName = srcProfileName;
            this.destProfileName = destProfileName;
            this.overwrite = overwrite;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="copyUserProfileResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class copyUserProfileResponse {
        
        
        /// <summary>
        /// copyUserProfileResponse has no body members. The reply is an empty wrapper and carries
        /// no result value.
        /// </summary>
        public copyUserProfileResponse() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="retrieveAllDataSources", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class retrieveAllDataSourcesRequest {
        
        /// <summary>
        /// The only member is the token, sent unqualified inside the retrieveAllDataSources
        /// wrapper.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public retrieveAllDataSourcesRequest() {
        }

        /// <summary>
        /// Sets the token.
        /// </summary>
        public retrieveAllDataSourcesRequest(string accessToken) {
            this.accessToken = accessToken;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="retrieveAllDataSourcesResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class retrieveAllDataSourcesResponse {
        
        /// <summary>
        /// The reply is an array of labelValue items, each read from a repeated &lt;return&gt;
        /// element in arrival order. retrieveDataReports, retrieveObservations,
        /// retrieveAllAttributes and getAllHolidayGroups reuse this same reply shape.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public labelValue[] @return;
        
        /// <summary>
        /// Used by the serializer when reading the list of sources.
        /// </summary>
        public retrieveAllDataSourcesResponse() {
        }

        /// <summary>
        /// Keeps the array reference given.
        /// </summary>
        public retrieveAllDataSourcesResponse(labelValue[] @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="retrieveDataReports", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class retrieveDataReportsRequest {
        
        /// <summary>
        /// The token is first, followed by the dataSource string that scopes the report list.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        /// <summary>
        /// dataSource is plain text in second position. Null leaves the element out rather than
        /// sending an empty one.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string dataSource;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public retrieveDataReportsRequest() {
        }

        /// <summary>
        /// Assigns the token and the source in wire order.
        /// </summary>
        public retrieveDataReportsRequest(string accessToken, string dataSource) {
            this.accessToken = accessToken;
            this.dataSource = dataSource;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="retrieveDataReportsResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class retrieveDataReportsResponse {
        
        /// <summary>
        /// Each &lt;return&gt; element becomes one labelValue, read in the same way as
        /// retrieveAllDataSourcesResponse.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public labelValue[] @return;
        
        /// <summary>
        /// The serializer's constructor.
        /// </summary>
        public retrieveDataReportsResponse() {
        }

        /// <summary>
        /// Stores the given array by reference.
        /// </summary>
        public retrieveDataReportsResponse(labelValue[] @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="retrieveObservations", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class retrieveObservationsRequest {
        
        /// <summary>
        /// retrieveObservations narrows the lookup by both source and report, so this request
        /// carries one more string than retrieveDataReports.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        /// <summary>
        /// The source name is sent in second position, as text.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string dataSource;
        /// <summary>
        /// The report name is sent last (Order=2).
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string dataReport;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public retrieveObservationsRequest() {
        }

        /// <summary>
        /// Assigns all three fields in wire order.
        /// </summary>
        public retrieveObservationsRequest(string accessToken, string dataSource, string dataReport) {
            this.accessToken = accessToken;
            this.dataSource = dataSource;
            this.dataReport = dataReport;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="retrieveObservationsResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class retrieveObservationsResponse {
        
        /// <summary>
        /// The reply is a labelValue array, with one entry per &lt;return&gt; element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public labelValue[] @return;
        
        /// <summary>
        /// Used by the serializer to read the reply.
        /// </summary>
        public retrieveObservationsResponse() {
        }

        /// <summary>
        /// Keeps the array as given.
        /// </summary>
        public retrieveObservationsResponse(labelValue[] @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="retrieveAllAttributes", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class retrieveAllAttributesRequest {
        
        /// <summary>
        /// retrieveAllAttributes adds a single observation to the source and report, for four
        /// members in total.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        /// <summary>
        /// The source is sent as text, in second position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string dataSource;
        /// <summary>
        /// The report is sent as text, in third position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string dataReport;
        /// <summary>
        /// observation is a single string here, unlike the observations array in
        /// getReportDataRequest. Only one element is ever written for it.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public string observation;
        
        /// <summary>
        /// The serializer requires this constructor.
        /// </summary>
        public retrieveAllAttributesRequest() {
        }

        /// <summary>
        /// The arguments follow Order 0 to 3.
        /// </summary>
        public retrieveAllAttributesRequest(string accessToken, string dataSource, string dataReport, string observation) {
            this.accessToken = accessToken;
            this.dataSource = dataSource;
            this.dataReport = dataReport;
            this.observation = observation;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="retrieveAllAttributesResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class retrieveAllAttributesResponse {
        
        /// <summary>
        /// The reply is a labelValue array built from the repeated &lt;return&gt; elements.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public labelValue[] @return;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public retrieveAllAttributesResponse() {
        }

        /// <summary>
        /// Stores the given array by reference.
        /// </summary>
        public retrieveAllAttributesResponse(labelValue[] @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="retrieveFilters", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class retrieveFiltersRequest {
        
        /// <summary>
        /// retrieveFilters carries no accessToken. Its only member is a filterInterval, which is
        /// written as a nested &lt;interval&gt; element laid out by that type's own mapping.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public filterInterval interval;
        
        /// <summary>
        /// Used by the serializer. interval stays null until set.
        /// </summary>
        public retrieveFiltersRequest() {
        }

        /// <summary>
        /// Sets the single interval member.
        /// </summary>
        public retrieveFiltersRequest(filterInterval interval) {
            this.interval = interval;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="retrieveFiltersResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class retrieveFiltersResponse {
        
        /// <summary>
        /// Each &lt;return&gt; element becomes one filterItem, in the order received.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public filterItem[] @return;
        
        /// <summary>
        /// The serializer's constructor.
        /// </summary>
        public retrieveFiltersResponse() {
        }

        /// <summary>
        /// Holds the given filterItem array.
        /// </summary>
        public retrieveFiltersResponse(filterItem[] @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="retrieveAttributeValues", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class retrieveAttributeValuesRequest {
        
        /// <summary>
        /// retrieveAttributeValues sends the token, source, report, observation and then an
        /// attribute filter.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        /// <summary>
        /// The source name goes in second position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string dataSource;
        /// <summary>
        /// The report name goes in third position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string dataReport;
        /// <summary>
        /// A single observation is sent in fourth position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public string observation;
        /// <summary>
        /// attrFilter reuses the reportAttribute type that the reply returns, so attributes read
        /// from one reply can be passed straight back in a later request. Each item becomes a
        /// repeated &lt;attrFilter&gt; element, and null writes none.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=4)]
        public reportAttribute[] attrFilter;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public retrieveAttributeValuesRequest() {
        }

        /// <summary>
        /// Assigns all five members in wire order. The filter array is stored by reference.
        /// </summary>
        public retrieveAttributeValuesRequest(string accessToken, string dataSource, string dataReport, string observation, reportAttribute[] attrFilter) {
            this.accessToken = accessToken;
            this.dataSource = dataSource;
            this.dataReport = dataReport;
            this.observation = observation;
            this.attrFilter = attrFilter;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="retrieveAttributeValuesResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class retrieveAttributeValuesResponse {
        
        /// <summary>
        /// The reply is a reportAttribute array, one entry per &lt;return&gt; element. It is the
        /// same type the request accepts as attrFilter.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public reportAttribute[] @return;
        
        /// <summary>
        /// Used by the serializer when reading.
        /// </summary>
        public retrieveAttributeValuesResponse() {
        }

        /// <summary>
        /// Keeps the given array.
        /// </summary>
        public retrieveAttributeValuesResponse(reportAttribute[] @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="retrieveReportInformation", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class retrieveReportInformationRequest {
        
        /// <summary>
        /// The token comes first, as in most requests here.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        /// <summary>
        /// The field type and the field name are both dataSource. C# resolves the declaration, and
        /// the element &lt;dataSource&gt; holds a nested object rather than the plain string that
        /// other requests send under the same element name.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public dataSource dataSource;
        
        /// <summary>
        /// The serializer needs this constructor.
        /// </summary>
        public retrieveReportInformationRequest() {
        }

        /// <summary>
        /// Stores the token and the dataSource object by reference.
        /// </summary>
        public retrieveReportInformationRequest(string accessToken, dataSource dataSource) {
            this.accessToken = accessToken;
            this.dataSource = dataSource;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="retrieveReportInformationResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class retrieveReportInformationResponse {
        
        /// <summary>
        /// The reply is one reportInformation object read from &lt;return&gt;, or null if that
        /// element is missing.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public reportInformation @return;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public retrieveReportInformationResponse() {
        }

        /// <summary>
        /// Wraps an existing reportInformation.
        /// </summary>
        public retrieveReportInformationResponse(reportInformation @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getSeriesId", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getSeriesIdRequest {
        
        /// <summary>
        /// getSeriesId sends only an int index and no token. As a value type it is always written,
        /// so an instance made with the parameterless constructor sends 0.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public int index;
        
        /// <summary>
        /// Used by the serializer. index starts at 0.
        /// </summary>
        public getSeriesIdRequest() {
        }

        /// <summary>
        /// Sets the index.
        /// </summary>
        public getSeriesIdRequest(int index) {
            this.index = index;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getSeriesIdResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getSeriesIdResponse {
        
        /// <summary>
        /// The series id comes back as a string from &lt;return&gt;.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string @return;
        
        /// <summary>
        /// The serializer's constructor.
        /// </summary>
        public getSeriesIdResponse() {
        }

        /// <summary>
        /// Sets the reply string.
        /// </summary>
        public getSeriesIdResponse(string @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="sendDataRequest", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class sendDataRequestRequest {
        
        /// <summary>
        /// The wrapper name is sendDataRequest, and the class name adds a second Request suffix.
        /// Only WrapperName reaches the wire, so renaming the class would not change the message.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        /// <summary>
        /// request is a dataRequest object, the same type that getDataRequest and
        /// getDataRequestFromProfileTemplate return. A request loaded from a profile can therefore
        /// be sent here unchanged.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public dataRequest request;
        /// <summary>
        /// dataFormat is a free string in the last position, and no set of values is enforced here.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string dataFormat;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public sendDataRequestRequest() {
        }

        /// <summary>
        /// Assigns the token, the dataRequest and the format in wire order. The dataRequest is held
        /// by reference.
        /// </summary>
        public sendDataRequestRequest(string accessToken, dataRequest request, string dataFormat) {
            this.accessToken = accessToken;
            this.request = request;
            this.dataFormat = dataFormat;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="sendDataRequestResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class sendDataRequestResponse {
        
        /// <summary>
        /// The result of sending the data request comes back as a single string from
        /// &lt;return&gt;.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string @return;
        
        /// <summary>
        /// Used by the serializer.
        /// </summary>
        public sendDataRequestResponse() {
        }

        /// <summary>
        /// Sets the reply string.
        /// </summary>
        public sendDataRequestResponse(string @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDataRequest", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getDataRequestRequest {
        
        /// <summary>
        /// getDataRequest identifies a stored profile by owner and name, after the token.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        /// <summary>
        /// profileOwner is sent in second position, as text.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string profileOwner;
        /// <summary>
        /// profileName is sent in third position, as text.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string profileName;
        
        /// <summary>
        /// The serializer needs this constructor.
        /// </summary>
        public getDataRequestRequest() {
        }

        /// <summary>
        /// Assigns all three fields in wire order.
        /// </summary>
        public getDataRequestRequest(string accessToken, string profileOwner, string profileName) {
            this.accessToken = accessToken;
            this.profileOwner = profileOwner;
            this.profileName = profileName;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDataRequestResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getDataRequestResponse {
        
        /// <summary>
        /// The reply is a dataRequest object that matches the input type of sendDataRequestRequest
        /// and saveDataRequestAsProfileRequest.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public dataRequest @return;
        
        /// <summary>
        /// Used by the serializer.
        /// </summary>
        public getDataRequestResponse() {
        }

        /// <summary>
        /// Stores the given dataRequest.
        /// </summary>
        public getDataRequestResponse(dataRequest @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDataRequestFromProfileTemplate", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getDataRequestFromProfileTemplateRequest {
        
        /// <summary>
        /// This request has the same first three members as getDataRequestRequest and adds a
        /// configName at Order=3.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        /// <summary>
        /// profileOwner is sent in second position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string profileOwner;
        /// <summary>
        /// profileName is sent in third position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string profileName;
        /// <summary>
        /// configName is the extra element that sets this request apart from getDataRequest. A null
        /// value omits it.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public string configName;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public getDataRequestFromProfileTemplateRequest() {
        }

        /// <summary>
        /// The arguments follow Order 0 to 3.
        /// </summary>
        public getDataRequestFromProfileTemplateRequest(string accessToken, string profileOwner, string profileName, string configName) {
            this.accessToken = accessToken;
            this.profileOwner = profileOwner;
            this.profileName = profileName;
            this.configName = configName;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDataRequestFromProfileTemplateResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getDataRequestFromProfileTemplateResponse {
        
        /// <summary>
        /// The reply is a dataRequest, the same as getDataRequestResponse.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public dataRequest @return;
        
        /// <summary>
        /// The serializer's constructor.
        /// </summary>
        public getDataRequestFromProfileTemplateResponse() {
        }

        /// <summary>
        /// Wraps the given dataRequest.
        /// </summary>
        public getDataRequestFromProfileTemplateResponse(dataRequest @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="saveDataRequestAsProfile", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class saveDataRequestAsProfileRequest {
        
        /// <summary>
        /// saveDataRequestAsProfile sends a token, a dataRequest object and the profile name under
        /// which to store it.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        /// <summary>
        /// The dataRequest is written as a nested &lt;request&gt; element in second position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public dataRequest request;
        /// <summary>
        /// profileName is the last element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string profileName;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public saveDataRequestAsProfileRequest() {
        }

        /// <summary>
        /// Assigns the members in wire order and keeps the dataRequest by reference.
        /// </summary>
        public saveDataRequestAsProfileRequest(string accessToken, dataRequest request, string profileName) {
            this.accessToken = accessToken;
            this.request = request;
            this.profileName = profileName;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="saveDataRequestAsProfileResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class saveDataRequestAsProfileResponse {
        
        /// <summary>
        /// The outcome is a bool. A missing &lt;return&gt; element leaves it false, which looks the
        /// same as a negative answer.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public bool @return;
        
        public saveDataRequestAsProfileResponse() {
        }

        /// <summary>
        /// Sets the reply flag.
        /// </summary>
        public saveDataRequestAsProfileResponse(bool @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getAllHolidayGroups", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getAllHolidayGroupsRequest {
        
        /// <summary>
        /// The token is the only member.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        
        /// <summary>
        /// The serializer needs this constructor.
        /// </summary>
        public getAllHolidayGroupsRequest() {
        }

        /// <summary>
        /// Sets the token.
        /// </summary>
        public getAllHolidayGroupsRequest(string accessToken) {
            this.accessToken = accessToken;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getAllHolidayGroupsResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getAllHolidayGroupsResponse {
        
        /// <summary>
        /// The holiday groups come back as a labelValue array, one entry per &lt;return&gt;
        /// element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public labelValue[] @return;
        
        /// <summary>
        /// Used by the serializer.
        /// </summary>
        public getAllHolidayGroupsResponse() {
        }

        /// <summary>
        /// Keeps the given array.
        /// </summary>
        public getAllHolidayGroupsResponse(labelValue[] @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="retrieveUnitConversion", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class retrieveUnitConversionRequest {
        
        /// <summary>
        /// The token is sent first, as in the other token-based requests.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        /// <summary>
        /// unitValue is passed as text in second position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string unitValue;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public retrieveUnitConversionRequest() {
        }

        /// <summary>
        /// Assigns the token and the unit value.
        /// </summary>
        public retrieveUnitConversionRequest(string accessToken, string unitValue) {
            this.accessToken = accessToken;
            this.unitValue = unitValue;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getAllCurves", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getAllCurvesRequest {
        
        /// <summary>
        /// getAllCurves authenticates with loginId, password and clientName, and then sends a date
        /// range, two flags and an export type, for eight members numbered 0 to 7.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string loginId;
        /// <summary>
        /// The password is sent in second position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string password;
        /// <summary>
        /// clientName is sent in third position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string clientName;
        /// <summary>
        /// fromDate is a string, so its format is whatever the caller supplies.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public string fromDate;
        /// <summary>
        /// toDate is also a string and is not compared with fromDate here.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=4)]
        public string toDate;
        /// <summary>
        /// The bool flags are always written. Instances made with the parameterless constructor
        /// send false for both.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=5)]
        public bool includeReportProperties;
        /// <summary>
        /// This is the second flag, at Order=6.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=6)]
        public bool includeResultsetProperties;
        /// <summary>
        /// exportType is a free string and the last element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=7)]
        public string exportType;
        
        /// <summary>
        /// The serializer needs this constructor.
        /// </summary>
        public getAllCurvesRequest() {
        }

        /// <summary>
        /// The eight parameters map one to one onto Order 0 to 7, with the two bools placed between
        /// the dates and exportType.
        /// </summary>
        public getAllCurvesRequest(string loginId, string password, string clientName, string fromDate, string toDate, bool includeReportProperties, bool includeResultsetProperties, string exportType) {
            this.loginId = loginId;
            this.password = password;
            this.clientName = clientName;
            this.fromDate = fromDate;
            this.toDate = toDate;
            this.includeReportProperties = includeReportProperties;
            this.includeResultsetProperties = includeResultsetProperties;
            this.exportType = exportType;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getAllCurvesByAccessTokenResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getAllCurvesByAccessTokenResponse {
        
        /// <summary>
        /// The wrapper name is getAllCurvesByAccessTokenResponse. The reply is a single string from
        /// &lt;return&gt;.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string @return;
        
        /// <summary>
        /// Used by the serializer.
        /// </summary>
        public getAllCurvesByAccessTokenResponse() {
        }

        /// <summary>
        /// Sets the reply string.
        /// </summary>
        public getAllCurvesByAccessTokenResponse(string @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurvesResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getCurvesResponse {
        
        /// <summary>
        /// The getCurvesResponse wrapper also carries just a string in &lt;return&gt;.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string @return;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public getCurvesResponse() {
        }

        /// <summary>
        /// Sets the reply string.
        /// </summary>
        public getCurvesResponse(string @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurvesModified", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getCurvesModifiedRequest {
        
        /// <summary>
        /// getCurvesModified has eleven members (Order 0 to 10): credentials, date range, curve
        /// names, flags, export type, a modification cutoff and a property filter.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string loginId;
        /// <summary>
        /// The password is sent in second position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string password;
        /// <summary>
        /// clientName is sent in third position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string clientName;
        /// <summary>
        /// fromDate is raw text in fourth position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public string fromDate;
        /// <summary>
        /// toDate is raw text in fifth position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=4)]
        public string toDate;
        /// <summary>
        /// Each name becomes a repeated &lt;curveNames&gt; element at Order=5. A null array writes
        /// none.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=5)]
        public string[] curveNames;
        /// <summary>
        /// includeReportProperties is always sent, and defaults to false.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=6)]
        public bool includeReportProperties;
        /// <summary>
        /// includeResultsetProperties is always sent, and defaults to false.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=7)]
        public bool includeResultsetProperties;
        /// <summary>
        /// exportType is free text at Order=8.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=8)]
        public string exportType;
        /// <summary>
        /// minDateModified is a string, so the cutoff format is chosen by the caller.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=9)]
        public string minDateModified;
        /// <summary>
        /// Each labelValue becomes a repeated &lt;propertyFilter&gt; element at the end of the
        /// body.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=10)]
        public labelValue[] propertyFilter;
        
        /// <summary>
        /// The serializer needs this constructor.
        /// </summary>
        public getCurvesModifiedRequest() {
        }

        /// <summary>
        /// The eleven arguments follow the Order sequence exactly. Both arrays are stored by
        /// reference.
        /// </summary>
        public getCurvesModifiedRequest(string loginId, string password, string clientName, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string exportType, string minDateModified, labelValue[] propertyFilter) {
            this.loginId = loginId;
            this.password = password;
            this.clientName = clientName;
            this.fromDate = fromDate;
            this.toDate = toDate;
            this.curveNames = curveNames;
            this.includeReportProperties = includeReportProperties;
            this.includeResultsetProperties = includeResultsetProperties;
            this.exportType = exportType;
            this.minDateModified = minDateModified;
            this.propertyFilter = propertyFilter;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurvesModifiedResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getCurvesModifiedResponse {
        
        /// <summary>
        /// The reply is a single string from &lt;return&gt;.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string @return;
        
        /// <summary>
        /// Used by the serializer.
        /// </summary>
        public getCurvesModifiedResponse() {
        }

        /// <summary>
        /// Sets the reply string.
        /// </summary>
        public getCurvesModifiedResponse(string @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurvesModifiedByAccessToken", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getCurvesModifiedByAccessTokenRequest {
        
        /// <summary>
        /// This request matches getCurvesModifiedRequest, except that one token replaces loginId,
        /// password and clientName. Every later member therefore shifts down by two: curveNames is
        /// Order=3 here but Order=5 there.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        /// <summary>
        /// fromDate is sent in second position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string fromDate;
        /// <summary>
        /// toDate is sent in third position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string toDate;
        /// <summary>
        /// The curve names are sent as repeated elements at Order=3.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public string[] curveNames;
        /// <summary>
        /// This flag is always written.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=4)]
        public bool includeReportProperties;
        /// <summary>
        /// This flag is always written.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=5)]
        public bool includeResultsetProperties;
        /// <summary>
        /// exportType is sent at Order=6.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=6)]
        public string exportType;
        /// <summary>
        /// The cutoff string is sent at Order=7.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=7)]
        public string minDateModified;
        /// <summary>
        /// The property filter is sent as repeated elements at Order=8, the last position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=8)]
        public labelValue[] propertyFilter;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public getCurvesModifiedByAccessTokenRequest() {
        }

        /// <summary>
        /// The nine arguments map onto Order 0 to 8. The arrays are kept by reference.
        /// </summary>
        public getCurvesModifiedByAccessTokenRequest(string accessToken, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string exportType, string minDateModified, labelValue[] propertyFilter) {
            this.accessToken = accessToken;
            this.fromDate = fromDate;
            this.toDate = toDate;
            this.curveNames = curveNames;
            this.includeReportProperties = includeReportProperties;
            this.includeResultsetProperties = includeResultsetProperties;
            this.exportType = exportType;
            this.minDateModified = minDateModified;
            this.propertyFilter = propertyFilter;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurvesModifiedByAccessTokenResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getCurvesModifiedByAccessTokenResponse {
        
        /// <summary>
        /// The reply is a string from &lt;return&gt;.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string @return;
        
        /// <summary>
        /// Used by the serializer.
        /// </summary>
        public getCurvesModifiedByAccessTokenResponse() {
        }

        /// <summary>
        /// Sets the reply string.
        /// </summary>
        public getCurvesModifiedByAccessTokenResponse(string @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDataForCurvesModified", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getDataForCurvesModifiedRequest {
        
        /// <summary>
        /// getDataForCurvesModified has the same fields as the token-based getCurvesModified, but
        /// without exportType, so minDateModified moves to Order=6 and propertyFilter to Order=7.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        /// <summary>
        /// fromDate is sent in second position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string fromDate;
        /// <summary>
        /// toDate is sent in third position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string toDate;
        /// <summary>
        /// The curve names are sent as repeated elements.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public string[] curveNames;
        /// <summary>
        /// This flag is always written.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=4)]
        public bool includeReportProperties;
        /// <summary>
        /// This flag is always written.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=5)]
        public bool includeResultsetProperties;
        /// <summary>
        /// The cutoff is sent at Order=6.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=6)]
        public string minDateModified;
        /// <summary>
        /// The filter is sent at Order=7 as repeated elements.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=7)]
        public labelValue[] propertyFilter;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public getDataForCurvesModifiedRequest() {
        }

        /// <summary>
        /// The eight parameters follow the wire order. There is no exportType argument.
        /// </summary>
        public getDataForCurvesModifiedRequest(string accessToken, string fromDate, string toDate, string[] curveNames, bool includeReportProperties, bool includeResultsetProperties, string minDateModified, labelValue[] propertyFilter) {
            this.accessToken = accessToken;
            this.fromDate = fromDate;
            this.toDate = toDate;
            this.curveNames = curveNames;
            this.includeReportProperties = includeReportProperties;
            this.includeResultsetProperties = includeResultsetProperties;
            this.minDateModified = minDateModified;
            this.propertyFilter = propertyFilter;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDataForCurvesModifiedResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getDataForCurvesModifiedResponse {
        
        /// <summary>
        /// Unlike the string replies of the getCurves variants, this reply is a profileData object.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public profileData @return;
        
        /// <summary>
        /// Used by the serializer.
        /// </summary>
        public getDataForCurvesModifiedResponse() {
        }

        /// <summary>
        /// Wraps the given profileData.
        /// </summary>
        public getDataForCurvesModifiedResponse(profileData @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getProfilesByUserAndProperty", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getProfilesByUserAndPropertyRequest {
        
        /// <summary>
        /// This request is like getProfilesByProperty, with a username inserted at Order=1, which
        /// pushes propertyType and propertyValues down by one.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        /// <summary>
        /// username is sent in second position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string username;
        /// <summary>
        /// propertyType is sent in third position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string propertyType;
        /// <summary>
        /// Each value becomes a repeated &lt;propertyValues&gt; element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public string[] propertyValues;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public getProfilesByUserAndPropertyRequest() {
        }

        /// <summary>
        /// Assigns the four members in wire order.
        /// </summary>
        public getProfilesByUserAndPropertyRequest(string accessToken, string username, string propertyType, string[] propertyValues) {
            this.accessToken = accessToken;
            this.username = username;
            this.propertyType = propertyType;
            this.propertyValues = propertyValues;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getProfilesByUserAndPropertyResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getProfilesByUserAndPropertyResponse {
        
        /// <summary>
        /// The reply is a string array, one entry per &lt;return&gt; element, rather than the
        /// profileInfoBean array that getProfilesByProperty returns.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string[] @return;
        
        /// <summary>
        /// Used by the serializer.
        /// </summary>
        public getProfilesByUserAndPropertyResponse() {
        }

        /// <summary>
        /// Keeps the given array.
        /// </summary>
        public getProfilesByUserAndPropertyResponse(string[] @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurvesByStatus", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getCurvesByStatusRequest {
        
        /// <summary>
        /// getCurvesByStatus uses credentials, then curves, a single inputDate and a status string,
        /// then the two flags and exportType.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string loginId;
        /// <summary>
        /// The password is sent in second position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string password;
        /// <summary>
        /// clientName is sent in third position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string clientName;
        /// <summary>
        /// curves, not curveNames, is the element name here, so each item is written as a repeated
        /// &lt;curves&gt; element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public string[] curves;
        /// <summary>
        /// inputDate is one date string, not a range.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=4)]
        public string inputDate;
        /// <summary>
        /// status is free text, and no allowed values are enforced here.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=5)]
        public string status;
        /// <summary>
        /// This flag is always written.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=6)]
        public bool includeReportProperties;
        /// <summary>
        /// This flag is always written.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=7)]
        public bool includeResultsetProperties;
        /// <summary>
        /// exportType is the last element, at Order=8.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=8)]
        public string exportType;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public getCurvesByStatusRequest() {
        }

        /// <summary>
        /// The nine arguments follow Order 0 to 8.
        /// </summary>
        public getCurvesByStatusRequest(string loginId, string password, string clientName, string[] curves, string inputDate, string status, bool includeReportProperties, bool includeResultsetProperties, string exportType) {
            this.loginId = loginId;
            this.password = password;
            this.clientName = clientName;
            this.curves = curves;
            this.inputDate = inputDate;
            this.status = status;
            this.includeReportProperties = includeReportProperties;
            this.includeResultsetProperties = includeResultsetProperties;
            this.exportType = exportType;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurvesByStatusResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getCurvesByStatusResponse {
        
        /// <summary>
        /// The reply is a string from &lt;return&gt;.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string @return;
        
        /// <summary>
        /// Used by the serializer.
        /// </summary>
        public getCurvesByStatusResponse() {
        }

        /// <summary>
        /// Sets the reply string.
        /// </summary>
        public getCurvesByStatusResponse(string @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDataForCurvesByStatus", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getDataForCurvesByStatusRequest {
        
        /// <summary>
        /// This request is the token-based counterpart of getCurvesByStatus, without exportType, so
        /// it has six members.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        /// <summary>
        /// The curves are sent as repeated elements at Order=1.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string[] curves;
        /// <summary>
        /// inputDate is a raw string.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string inputDate;
        /// <summary>
        /// status is a raw string.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public string status;
        /// <summary>
        /// This flag is always written.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=4)]
        public bool includeReportProperties;
        /// <summary>
        /// This flag is always written.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=5)]
        public bool includeResultsetProperties;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public getDataForCurvesByStatusRequest() {
        }

        /// <summary>
        /// Assigns the six members in wire order.
        /// </summary>
        public getDataForCurvesByStatusRequest(string accessToken, string[] curves, string inputDate, string status, bool includeReportProperties, bool includeResultsetProperties) {
            this.accessToken = accessToken;
            this.curves = curves;
            this.inputDate = inputDate;
            this.status = status;
            this.includeReportProperties = includeReportProperties;
            this.includeResultsetProperties = includeResultsetProperties;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDataForCurvesByStatusResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getDataForCurvesByStatusResponse {
        
        /// <summary>
        /// The reply is a profileData object, matching getDataForCurvesModifiedResponse.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public profileData @return;
        
        /// <summary>
        /// Used by the serializer.
        /// </summary>
        public getDataForCurvesByStatusResponse() {
        }

        /// <summary>
        /// Wraps the given profileData.
        /// </summary>
        public getDataForCurvesByStatusResponse(profileData @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurveStatus", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getCurveStatusRequest {
        
        /// <summary>
        /// getCurveStatus sends credentials and a property filter, and nothing else.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string loginId;
        /// <summary>
        /// The password is sent in second position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string password;
        /// <summary>
        /// clientName is sent in third position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string clientName;
        /// <summary>
        /// The filter is sent as repeated &lt;propertyFilter&gt; elements. A null array means no
        /// filter elements are written.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public labelValue[] propertyFilter;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public getCurveStatusRequest() {
        }

        /// <summary>
        /// Assigns the four members in wire order.
        /// </summary>
        public getCurveStatusRequest(string loginId, string password, string clientName, labelValue[] propertyFilter) {
            this.loginId = loginId;
            this.password = password;
            this.clientName = clientName;
            this.propertyFilter = propertyFilter;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurveStatusResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getCurveStatusResponse {
        
        /// <summary>
        /// Each &lt;return&gt; element becomes one curveStatusObject. The three other
        /// getCurveStatus variants return the same shape.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public curveStatusObject[] @return;
        
        /// <summary>
        /// Used by the serializer.
        /// </summary>
        public getCurveStatusResponse() {
        }

        /// <summary>
        /// Keeps the given array.
        /// </summary>
        public getCurveStatusResponse(curveStatusObject[] @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurveStatusByDate", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getCurveStatusByDateRequest {
        
        /// <summary>
        /// This request is getCurveStatus with an applyDate inserted at Order=3, before the filter.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string loginId;
        /// <summary>
        /// The password is sent in second position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string password;
        /// <summary>
        /// clientName is sent in third position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string clientName;
        /// <summary>
        /// applyDate is a raw string in fourth position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public string applyDate;
        /// <summary>
        /// The filter is sent last, at Order=4.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=4)]
        public labelValue[] propertyFilter;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public getCurveStatusByDateRequest() {
        }

        /// <summary>
        /// The five arguments follow the wire order.
        /// </summary>
        public getCurveStatusByDateRequest(string loginId, string password, string clientName, string applyDate, labelValue[] propertyFilter) {
            this.loginId = loginId;
            this.password = password;
            this.clientName = clientName;
            this.applyDate = applyDate;
            this.propertyFilter = propertyFilter;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurveStatusByDateResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getCurveStatusByDateResponse {
        
        /// <summary>
        /// The reply is a curveStatusObject array.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public curveStatusObject[] @return;
        
        /// <summary>
        /// Used by the serializer.
        /// </summary>
        public getCurveStatusByDateResponse() {
        }

        /// <summary>
        /// Keeps the given array.
        /// </summary>
        public getCurveStatusByDateResponse(curveStatusObject[] @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurveStatusByName", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getCurveStatusByNameRequest {
        
        /// <summary>
        /// This request is getCurveStatus with curveNames inserted at Order=3.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string loginId;
        /// <summary>
        /// The password is sent in second position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string password;
        /// <summary>
        /// clientName is sent in third position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string clientName;
        /// <summary>
        /// Each name becomes a repeated &lt;curveNames&gt; element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public string[] curveNames;
        /// <summary>
        /// The filter is sent last, at Order=4.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=4)]
        public labelValue[] propertyFilter;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public getCurveStatusByNameRequest() {
        }

        /// <summary>
        /// The five arguments follow the wire order.
        /// </summary>
        public getCurveStatusByNameRequest(string loginId, string password, string clientName, string[] curveNames, labelValue[] propertyFilter) {
            this.loginId = loginId;
            this.password = password;
            this.clientName = clientName;
            this.curveNames = curveNames;
            this.propertyFilter = propertyFilter;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurveStatusByNameResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getCurveStatusByNameResponse {
        
        /// <summary>
        /// The reply is a curveStatusObject array.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public curveStatusObject[] @return;
        
        /// <summary>
        /// Used by the serializer.
        /// </summary>
        public getCurveStatusByNameResponse() {
        }

        /// <summary>
        /// Keeps the given array.
        /// </summary>
        public getCurveStatusByNameResponse(curveStatusObject[] @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurveStatusByNameAndDate", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getCurveStatusByNameAndDateRequest {
        
        /// <summary>
        /// This request combines the ByName and ByDate variants: curveNames is at Order=3 and
        /// applyDate at Order=4, followed by the filter.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string loginId;
        /// <summary>
        /// The password is sent in second position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string password;
        /// <summary>
        /// clientName is sent in third position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string clientName;
        /// <summary>
        /// The names are sent as repeated elements.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public string[] curveNames;
        /// <summary>
        /// applyDate is a raw string that comes after the names.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=4)]
        public string applyDate;
        /// <summary>
        /// The filter is sent last, at Order=5.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=5)]
        public labelValue[] propertyFilter;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public getCurveStatusByNameAndDateRequest() {
        }

        /// <summary>
        /// The six arguments follow Order 0 to 5.
        /// </summary>
        public getCurveStatusByNameAndDateRequest(string loginId, string password, string clientName, string[] curveNames, string applyDate, labelValue[] propertyFilter) {
            this.loginId = loginId;
            this.password = password;
            this.clientName = clientName;
            this.curveNames = curveNames;
            this.applyDate = applyDate;
            this.propertyFilter = propertyFilter;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurveStatusByNameAndDateResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getCurveStatusByNameAndDateResponse {
        
        /// <summary>
        /// The reply is a curveStatusObject array.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public curveStatusObject[] @return;
        
        /// <summary>
        /// Used by the serializer.
        /// </summary>
        public getCurveStatusByNameAndDateResponse() {
        }

        /// <summary>
        /// Keeps the given array.
        /// </summary>
        public getCurveStatusByNameAndDateResponse(curveStatusObject[] @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getEncryptedPassword", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getEncryptedPasswordRequest {
        
        /// <summary>
        /// The token is the only member.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string accessToken;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public getEncryptedPasswordRequest() {
        }

        /// <summary>
        /// Sets the token.
        /// </summary>
        public getEncryptedPasswordRequest(string accessToken) {
            this.accessToken = accessToken;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getEncryptedPasswordResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class getEncryptedPasswordResponse {
        
        /// <summary>
        /// The reply is a single string from &lt;return&gt;, left null when that element is absent.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string @return;
        
        /// <summary>
        /// Used by the serializer.
        /// </summary>
        public getEncryptedPasswordResponse() {
        }

        /// <summary>
        /// Sets the reply string.
        /// </summary>
        public getEncryptedPasswordResponse(string @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="writeResultsetData", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class writeResultsetDataRequest {
        
        /// <summary>
        /// writeResultsetData has the same credential layout as writeData, with a
        /// resultsetWriteRequest at Order=3 in place of a writeRequest.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public string loginId;
        /// <summary>
        /// The password is sent in second position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=1)]
        public string password;
        /// <summary>
        /// clientName is sent in third position.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=2)]
        public string clientName;
        /// <summary>
        /// The request is written as a nested &lt;request&gt; element, laid out by
        /// resultsetWriteRequest's own mapping.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=3)]
        public resultsetWriteRequest request;
        
        /// <summary>
        /// Needed by the serializer.
        /// </summary>
        public writeResultsetDataRequest() {
        }

        /// <summary>
        /// Assigns the four members in wire order and keeps the request object by reference.
        /// </summary>
        public writeResultsetDataRequest(string loginId, string password, string clientName, resultsetWriteRequest request) {
            this.loginId = loginId;
            this.password = password;
            this.clientName = clientName;
            this.request = request;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="writeResultsetDataResponse", WrapperNamespace="http://service.datadirect.ze.com/", IsWrapped=true)]
    public partial class writeResultsetDataResponse {
        
        /// <summary>
        /// The reply is one resultsetWriteResult object from &lt;return&gt;, the resultset
        /// counterpart of writeDataResponse.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://service.datadirect.ze.com/", Order=0)]
        public resultsetWriteResult @return;
        
        /// <summary>
        /// Used by the serializer.
        /// </summary>
        public writeResultsetDataResponse() {
        }

        /// <summary>
        /// Wraps the given resultsetWriteResult.
        /// </summary>
        public writeResultsetDataResponse(resultsetWriteResult @return) {
            this.@return = @return;
        }
    }
}
