/*
 * Drives an OpenSSL certificate workflow in the remote /data/ directory through the omg helper.
 * Initialize-OmCertificateRequest writes an OpenSSL config and runs openssl req, leaving the
 * request in req.pem and its private key in tmpkey.pem. Get-OmCertificateRequest reads req.pem
 * back, and Clear-OmCertificateRequest deletes both files. Import-OmCertificate uploads a signed
 * certificate, converts DER, PKCS#7 DER or PKCS#7 PEM input to PEM, and checks it against
 * tmpkey.pem, so it needs an earlier Initialize run whose key is still present.
 * Import-OmRootCertificate converts a CA file into tmpca.pem the same way, and
 * Test-OmRootCertificate opens a TLS connection with openssl s_client using ca.pem. Most of these
 * cmdlets write a name/value array holding an "OK" flag as text and a "Result" message.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using TalvoBex;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace OmgPowerShell
{
    /// <summary>
    /// Removes the pending request and its key; after this, Import-OmCertificate's modulus check
    /// hashes "nokey" for the key side and so reports a mismatch.
    /// </summary>
    [Cmdlet(VerbsCommon.Clear, "OmCertificateRequest")]
    public class ClearOmCertificateRequest : OmgCmdlet
    {
        public override void Run()
        {
            omg.ScpDeleteFile("/data/", "req.pem");
            omg.ScpDeleteFile("/data/", "tmpkey.pem");
            // The return values of the two deletions are not checked, so "Done" is written in
            // every case that does not throw.
            WriteObject("Done");
        }
    }
    

    /// <summary>
    /// Returns the PEM text of req.pem, which an earlier Initialize-OmCertificateRequest produced.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "OmCertificateRequest")]
    public class GetOmCertificateRequest : OmgCmdlet
    {
        public override void Run()
        {
            string result = string.Empty;
            TalvoBex.NameValueList retObj = new NameValueList();
            
            try
            {
                string request = omg.ScpReadTextFile("/data/", "req.pem", true);
                // A null or empty read counts as a missing request: OK is "False" and Result holds
                // the fixed message, and no exception is raised.
                if (string.IsNullOrEmpty(request)) 
                {
                    result = "can't read certificate request file ";
                    retObj.Add(new TalvoBex.NameValue("OK", false.ToString()));
                }
                else 
                {
                    result = request;
                    retObj.Add(new TalvoBex.NameValue("OK", true.ToString()));
                } 
                
                // Result is always added after OK, so callers get exactly two entries in the order
                // OK, Result.
                retObj.Add(new TalvoBex.NameValue("Result", result));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            
            WriteObject(retObj.ToArray());
        }
    }
    
    
    /// <summary>
    /// Builds the request config locally, uploads it as cert.config and runs openssl req on the
    /// remote side; prompt=no makes openssl take the subject only from [req_dn] instead of asking
    /// for input, and encrypt_key=no together with -nodes leaves tmpkey.pem without a passphrase,
    /// so the later modulus check can read it.
    /// </summary>
    [Cmdlet(VerbsData.Initialize, "OmCertificateRequest")]
    public class InitializeOmCertificateRequest : OmgCmdlet
    {
        /// <summary>
        /// Only CommonName is mandatory; each optional field left unset is left out of the subject.
        /// </summary>
        private string _CommonName, _Email, _Country, _Province, _Locality, _OrgName, _OrgUnit;
        
        [Parameter(Position = 1, Mandatory=true, ValueFromPipelineByPropertyName = true, HelpMessage = "Certificates Common Name.")]
        [ValidateNotNullOrEmpty]
        public string CommonName
        {
            get { return _CommonName; }
            set { _CommonName = value; }
        }
        [Parameter(Position = 2, Mandatory=false, ValueFromPipelineByPropertyName = true, HelpMessage = "E-mail address.")]
        [ValidateNotNullOrEmpty]
        public string EmailAddress
        {
            get { return _Email; }
            set { _Email = value; }
        }
        [Parameter(Position = 3, Mandatory=false, ValueFromPipelineByPropertyName = true, HelpMessage = "Country short name (e.g. US, DE).")]
        [ValidateNotNullOrEmpty]
        public string CountryName
        {
            get { return _Country; }
            set { _Country = value; }
        }
        [Parameter(Position = 4, Mandatory=false, ValueFromPipelineByPropertyName = true, HelpMessage = "State or Province.")]
        [ValidateNotNullOrEmpty]
        public string StateProvince
        {
            get { return _Province; }
            set { _Province = value; }
        }
        [Parameter(Position = 5, Mandatory=false, ValueFromPipelineByPropertyName = true, HelpMessage = "Locality name.")]
        [ValidateNotNullOrEmpty]
        public string Locality
        {
            get { return _Locality; }
            set { _Locality = value; }
        }
        [Parameter(Position = 6, Mandatory=false, ValueFromPipelineByPropertyName = true, HelpMessage = "Organization Name.")]
        [ValidateNotNullOrEmpty]
        public string OrgName
        {
            get { return _OrgName; }
            set { _OrgName = value; }
        }
        [Parameter(Position = 7, Mandatory=false, ValueFromPipelineByPropertyName = true, HelpMessage = "Organization Unit.")]
        [ValidateNotNullOrEmpty]
        public string OrgUnit
        {
            get { return _OrgUnit; }
            set { _OrgUnit = value; }
        }

        public override void Run()
        {
            // Example: CommonName "gw1" and CountryName "DE" produce the lines [req],
            // encrypt_key=no, distinguished_name=req_dn, prompt=no, an empty line, [req_dn],
            // CN=gw1, C=DE.
            StringBuilder requestConfig = new StringBuilder();
            requestConfig.AppendLine("[req]");
            requestConfig.AppendLine("encrypt_key=no");
            requestConfig.AppendLine("distinguished_name=req_dn");
            requestConfig.AppendLine("prompt=no");
            requestConfig.AppendLine();
            requestConfig.AppendLine("[req_dn]");
            // Subject lines are written in the fixed order CN, C, emailAddress, L, O, OU, ST,
            // whatever the parameter positions; values are appended as given, without escaping.
            if (!string.IsNullOrEmpty(_CommonName)) {
                {
                    requestConfig.AppendLine("CN="+_CommonName);                    
                }
            }
            if (!string.IsNullOrEmpty(_Country)) {
                {
                    requestConfig.AppendLine("C="+_Country);                    
                }
            }
            if (!string.IsNullOrEmpty(_Email)) {
                {
                    requestConfig.AppendLine("emailAddress="+_Email);                    
                }
            }
            if (!string.IsNullOrEmpty(_Locality)) {
                {
                    requestConfig.AppendLine("L="+_Locality);                    
                }
            }
            if (!string.IsNullOrEmpty(_OrgName)) {
                {
                    requestConfig.AppendLine("O="+_OrgName);                    
                }
            }
            if (!string.IsNullOrEmpty(_OrgUnit)) {
                {
                    requestConfig.AppendLine("OU="+_OrgUnit);                    
                }
            }
            if (!string.IsNullOrEmpty(_Province)) {
                {
                    requestConfig.AppendLine("ST="+_Province);                    
                }
            }
            
            WriteVerbose(string.Format("Certificate request: {0} ",requestConfig.ToString()));
            
            List<string> result = new List<string>();
            // The old cert.config is removed first, so the write starts from an empty file.
            omg.ScpDeleteFile("/data/","cert.config");
            // If the write fails, openssl is not run and Cert_HandleMessage gets an empty list.
            if (omg.ScpWriteTextFile("/data/","cert.config", requestConfig.ToString())) {
                // Creates a new 2048-bit RSA key in tmpkey.pem and the request in req.pem; the
                // trailing echo appends openssl's exit code as the line
                // OPENSSL_NEWREQUEST_EXIT:=<n>, which Cert_HandleMessage reads to set ok.
                result = omg.DoCmdSsh("cd /data; openssl req -new -newkey rsa:2048 -nodes -keyout tmpkey.pem -out req.pem -config cert.config; echo OPENSSL_NEWREQUEST_EXIT:=$?;");
            }
            
            bool ok=false;
            string retMessage = omg.Cert_HandleMessage(result, out ok);
            
            TalvoBex.NameValueList retObj = new NameValueList();
            retObj.Add(new TalvoBex.NameValue("OK", ok.ToString()));
            retObj.Add(new TalvoBex.NameValue("Result", retMessage));
            
            WriteObject(retObj.ToArray());
        }
    }
    
    /// <summary>
    /// Uploads a signed certificate as tmpcert.pem, converts it to PEM where needed, and accepts it
    /// only if its RSA modulus matches the key in tmpkey.pem.
    /// </summary>
    [Cmdlet(VerbsData.Import, "OmCertificate")]
    public class ImportOmCertificate : OmgCmdlet
    {
        private string _CertFile;
        [Parameter(Position = 1,Mandatory=true, ValueFromPipelineByPropertyName = true, HelpMessage = "Full Path to certificate file (*.cer,*.pem, *.p7b).")]
        [ValidateNotNullOrEmpty]
        public string CertificateFile
        {
            get { return _CertFile; }
            set { _CertFile = value; }
        }
        
        public override void Run()
        {
            List<string> result = new List<string>();
            string retMessage;
            bool ok = false;
            try
            {
                // Clears any certificate left by an earlier run before the upload.
                omg.ScpDeleteFile("/data/","tmpcert.pem");
                // If the upload fails, the message is set and both shell steps are skipped, so ok
                // stays false.
                if (!omg.ScpUploadFile("/data/","tmpcert.pem", _CertFile)) {
                    retMessage = "import failed ";
                }
      
                else {
                    // A file with no line matching 'BEGIN.* CERTIFICATE' is treated as binary: it
                    // is tried as a DER X.509 certificate, then as a DER PKCS#7 bundle. A PEM file
                    // is tried as a PEM PKCS#7 bundle and otherwise kept as it is. Each successful
                    // conversion writes dummy.pem and moves it over tmpcert.pem.
                    result = omg.DoCmdSsh("cd /data; if test $(cat tmpcert.pem | grep -E 'BEGIN.* CERTIFICATE' | wc -l) -eq 0; then openssl x509 -inform der -in tmpcert.pem -out dummy.pem; if test $? -eq 0; then mv dummy.pem tmpcert.pem; echo 'DER'; else openssl pkcs7 -inform DER -in tmpcert.pem -print_certs -out dummy.pem; if test $? -eq 0; then mv dummy.pem tmpcert.pem; echo 'P7B DER'; else echo 'Unknown'; fi; fi; else openssl pkcs7 -inform PEM -in tmpcert.pem -print_certs -out dummy.pem; if test $? -eq 0; then mv dummy.pem tmpcert.pem; echo 'P7B PEM'; else echo 'PEM'; fi; fi;");

                    // The certificate and the key match when the MD5 of both RSA moduli is
                    // identical; uniq then leaves one line, and the marker reports 0. A side that
                    // openssl cannot read hashes its own word instead, so two unreadable files
                    // never match.
                    result = omg.DoCmdSsh("cd /data; if test $(((openssl x509 -noout -modulus -in tmpcert.pem || echo nocert) | openssl md5; (openssl rsa -noout -modulus -in tmpkey.pem || echo nokey) | openssl md5) | uniq | wc -l) -eq 1; then echo OPENSSL_VERIFYCERT_EXIT:=0; else echo OPENSSL_VERIFYCERT_EXIT:=1; fi;");
                    
                    retMessage = omg.Cert_HandleMessage(result, out ok);
                }
            }
            catch (Exception ex) {
                throw ex;
            }
            

            // Defaults apply only when Cert_HandleMessage returns an empty message; the
            // upload-failure text is not empty, so it is kept as it is.
            if (!ok && string.IsNullOrEmpty(retMessage)) retMessage = "Import failed";
            else if (ok && string.IsNullOrEmpty(retMessage)) retMessage = "Import succeeded";

            TalvoBex.NameValueList retObj = new NameValueList();
            retObj.Add(new TalvoBex.NameValue("OK", ok.ToString()));
            retObj.Add(new TalvoBex.NameValue("Result", retMessage));
            
            WriteObject(retObj.ToArray());
        
        }        
    }
    
    /// <summary>
    /// Uploads a CA certificate as tmpca.pem and converts it to PEM with the same format detection
    /// that Import-OmCertificate uses.
    /// </summary>
    [Cmdlet(VerbsData.Import, "OmRootCertificate")]
    public class ImportOmRootCertificate : OmgCmdlet
    {
        private string _CertFile;
        [Parameter(Position = 1,Mandatory=true, ValueFromPipelineByPropertyName = true, HelpMessage = "Full Path to certificate file (*.cer,*.pem, *.p7b).")]
        [ValidateNotNullOrEmpty]
        public string CertificateFile
        {
            get { return _CertFile; }
            set { _CertFile = value; }
        }
        
        public override void Run()
        {
            string result = string.Empty;
            List<string> retObj = new List<string>();
            bool ok = false;
            try
            {
                omg.ScpDeleteFile("/data/","tmpca.pem");
                if (!omg.ScpUploadFile("/data/","tmpca.pem", _CertFile)) {
                    result = "import failed ";
                }
      
                else {
                    retObj = omg.DoCmdSsh("cd /data; if test $(cat tmpca.pem | grep -E 'BEGIN.* CERTIFICATE' | wc -l) -eq 0; then openssl x509 -inform der -in tmpca.pem -out dummy.pem; if test $? -eq 0; then mv dummy.pem tmpca.pem; echo 'DER'; else openssl pkcs7 -inform DER -in tmpca.pem -print_certs -out dummy.pem; if test $? -eq 0; then mv dummy.pem tmpca.pem; echo 'P7B DER'; else echo 'Unknown'; fi; fi; else openssl pkcs7 -inform PEM -in tmpca.pem -print_certs -out dummy.pem; if test $? -eq 0; then mv dummy.pem tmpca.pem; echo 'P7B PEM'; else echo 'PEM'; fi; fi;");
                    // This replaces the conversion output, so Cert_HandleMessage is given only the
                    // line OPENSSL_VERIFYROOTCA_EXIT:=0.
                    retObj = omg.DoCmdSsh("echo OPENSSL_VERIFYROOTCA_EXIT:=0");

                    result = omg.Cert_HandleMessage(retObj, out ok);
                }
            }
            catch (Exception ex) {
                throw ex;
            }
            
            if (!ok && string.IsNullOrEmpty(result)) result = "Import failed";
            else if (ok && string.IsNullOrEmpty(result)) result = "Import succeeded";

            TalvoBex.NameValueList objResult = new NameValueList();
            objResult.Add(new TalvoBex.NameValue("OK", ok.ToString()));
            objResult.Add(new TalvoBex.NameValue("Result", result));
            
            WriteObject(objResult.ToArray());
        
        }
    }
    
    /// <summary>
    /// Connects to Host:Port with openssl s_client, using ca.pem as the trust store, and reports
    /// whether the handshake and the certificate verification both succeeded.
    /// </summary>
    [Cmdlet(VerbsDiagnostic.Test, "OmRootCertificate")]
    public class TestOmRootCertificate : OmgCmdlet
    {
        private string _Host;
        private string _Port;
        
        [Parameter(Position = 1,Mandatory=true, ValueFromPipelineByPropertyName = true, HelpMessage = "IP address of host to test certificate against.")]
        [ValidateNotNullOrEmpty]
        public string Host
        {
            get { return _Host; }
            set { _Host = value; }
        }
        
        [Parameter(Position = 2,Mandatory=true, ValueFromPipelineByPropertyName = true, HelpMessage = "IP port of host to test certificate against.")]
        [ValidateNotNullOrEmpty]
        public string Port
        {
            get { return _Port; }
            set { _Port = value; }
        }

        public override void Run()
        {
            string result = string.Empty;
            // Host and port are joined as "host:port" and passed as a single quoted argument, and
            // echo 'QUIT' ends the session after the handshake. When s_client exits with 0, the
            // "return code: N" line is rewritten to ssl_verify_result=N (one or two digits) and
            // openssl_result=0 follows; otherwise ssl_verify_result=1 and openssl_result=1 are
            // emitted. In both cases the full transcript follows, and the temporary file is then
            // removed.
            List<string> retList = omg.DoCmdSsh("cd /data; echo 'QUIT' | openssl s_client -CAfile ca.pem -state -showcerts -connect " + QuoteShellArgument(_Host + ":" + _Port) + " > result 2>&1; if test $? -eq 0; then grep 'return code: \\([0-9]*\\)' result | sed -e 's/[^0-9]*\\([0-9]\\{1,2\\}\\).*/ssl_verify_result=\\1/g'; echo 'openssl_result=0'; cat result; else echo 'ssl_verify_result=1'; echo 'openssl_result=1'; cat result; fi; if test -e result; then rm -f result; fi; ");
            bool ok=false;
            // A value of -1 means that no marker line has been seen yet.
            int openssl_result = -1;
            int ssl_verify_result = -1;
            Regex verifyresult = new Regex(@"^ssl_verify_result=(\d+)$");
            Regex execresult = new Regex(@"^openssl_result=(\d+)$");
            foreach(string resultRow in retList) 
            {
                // Parsing stops at the first openssl_result line, so transcript lines printed
                // after the markers cannot change the values.
                if (openssl_result<0) 
                {
                    if (verifyresult.IsMatch(resultRow)) { ssl_verify_result = int.Parse(verifyresult.Match(resultRow).Groups[1].Value.ToString()); }
                    if (execresult.IsMatch(resultRow)) 
                    { 
                        openssl_result = int.Parse(execresult.Match(resultRow).Groups[1].Value.ToString());
                        // Example: the rows "ssl_verify_result=0" and "openssl_result=0" give ok =
                        // true and a result of a newline followed by "Successful". If grep found
                        // no return code, ssl_verify_result stays -1 and the result is "Connection
                        // failed".
                        if (ssl_verify_result==0) {
                            result = result + System.Environment.NewLine + "Successful";
                            ok = true;
                        }
                        else {
                            result = result + System.Environment.NewLine + "Connection failed";
                        }
                    }
                }
            }
            
            // The result is empty only when no openssl_result line arrived at all.
            if (!ok && string.IsNullOrEmpty(result)) result = "Test failed";
            else if (ok && string.IsNullOrEmpty(result)) result = "Test succeeded";

            TalvoBex.NameValueList resultObj = new NameValueList();
            resultObj.Add(new TalvoBex.NameValue("OK", ok.ToString()));
            resultObj.Add(new TalvoBex.NameValue("Result", result));
            
            WriteObject(resultObj.ToArray());
        }        

        /// <summary>
        /// Wraps the value in single quotes and turns each embedded ' into '\'' (close the quote,
        /// add an escaped quote, reopen it); null becomes ''. Example: a'b becomes 'a'\''b'.
        /// </summary>
        private static string QuoteShellArgument(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }
    }
}
