/*
 * Carries a code for why BuildCacheDiagnostic rejected a diagnostic file; LoadDiagnosticPath
 * prints the code's name.
 */
using System;

namespace LANLETRA.HDT.Features.CacheDiagnosticLoader
{
    public class DiagException : Exception
    {
        public enum EXCEPTION_CODE
        {
            INVALID = -1, OK, CRC_MISMATCH, FILE_SIZE_MISMATCH
        }

        /// <summary>
        /// Stays OK when the parameterless constructor is used.
        /// </summary>
        protected EXCEPTION_CODE   m_eExceptionCode = EXCEPTION_CODE.OK;

        public DiagException() : base()
        {
        }
        public DiagException(EXCEPTION_CODE eExceptionCode)
        {
            ExceptionCode = eExceptionCode;
        }
        public EXCEPTION_CODE ExceptionCode
        {
            get { return m_eExceptionCode; }
            set { m_eExceptionCode = value; }
        }
    }
}
