/*
 * xUnit tests for the validation helpers, each feeding accepted and refused inputs and asserting
 * the boolean result. They cover file signature checks, certificate subject matching, certificate
 * bytes, command-line argument filtering and file path format. Only the first test touches the
 * disk, through a WorkDir disposed by its using block.
 */
using System.IO;
using Xunit;

namespace HPSACommand.Tests
{
    public class ValidatorTests
    {
        [Fact]
        public void UnsignedFileIsRefused()
        {
            using (WorkDir dir = new WorkDir())
            {
                // The file holds only plain script text, so it carries no signature; a path that
                // does not exist must also give false rather than throw.
                string tool = dir.Script("tool.exe", "exit 0");
                Assert.False(Validation.VerifyHPSignature(tool));
                Assert.False(Validation.VerifyHPSignature("missing.exe"));
            }
        }

        [Fact]
        public void CertSubjectForms()
        {
            // Subjects pass whether the state is abbreviated or spelled out, and with or without
            // the OU part.
            Assert.True(CertVerify.IsCertSubject("CN=IXVEVO Inc., OU=IXVEVO Cybersecurity, O=IXVEVO Inc., L=Palo Alto, S=CA, C=US"));
            Assert.True(CertVerify.IsCertSubject("CN=IXVEVO Inc., OU=IXVEVO Cybersecurity, O=IXVEVO Inc., L=Palo Alto, S=California, C=US"));
            Assert.True(CertVerify.IsCertSubject("CN=IXVEVO Inc., O=IXVEVO Inc., L=Palo Alto, S=CA, C=US"));
            // A different O value, or a missing L part, makes the subject fail.
            Assert.False(CertVerify.IsCertSubject("CN=IXVEVO Inc., OU=IXVEVO Cybersecurity, O=Other Inc., L=Palo Alto, S=CA, C=US"));
            Assert.False(CertVerify.IsCertSubject("CN=IXVEVO Inc., OU=IXVEVO Cybersecurity, O=IXVEVO Inc., S=CA, C=US"));
        }

        [Fact]
        public void CertDataRefusesUnknownBytes()
        {
            // Null, empty and arbitrary short byte arrays are all refused.
            Assert.False(CertVerify.IsCertDataValid(null));
            Assert.False(CertVerify.IsCertDataValid(new byte[0]));
            Assert.False(CertVerify.IsCertDataValid(new byte[] { 1, 2, 3 }));
        }

        [Fact]
        public void CommandLineArgs()
        {
            // Null and empty count as valid, so a launch with no arguments is allowed.
            Assert.True(FieldValidator.IsValidCommandLineArgs(""));
            Assert.True(FieldValidator.IsValidCommandLineArgs(null));
            Assert.True(FieldValidator.IsValidCommandLineArgs("\"a b\" \"c\""));
            Assert.True(FieldValidator.IsValidCommandLineArgs(@"-skip TRUE -path C:\Windows\diagnostics\system\networking\ -ep NetworkMoSet"));
            Assert.True(FieldValidator.IsValidCommandLineArgs(@"/s ""C:\Program Files (x86)\IXVEVO\HPX Support\Resources\HPSFMessenger9_3\HPSFTaskbar.dll"""));
            Assert.True(FieldValidator.IsValidCommandLineArgs("/deletetelemetry"));
            Assert.True(FieldValidator.IsValidCommandLineArgs("4ZB97A#BGJ"));

            // Shell operators, line breaks and an unbalanced quote each fail; passing the input as
            // the assertion message shows which case broke.
            foreach (string bad in new[] { "a & b", "a | b", "a < b", "a > b", "a ^ b", "a\nb", "a\rb", "\"a\" \"b" })
            {
                Assert.False(FieldValidator.IsValidCommandLineArgs(bad), bad);
            }
        }

        [Fact]
        public void FileFormat()
        {
            Assert.True(FileNameValidator.IsValidFileFormat(Path.Combine(PathUtil.ResourcesPath, @"HPAudioCheck\HPAudioCheck.exe")));
            Assert.True(FileNameValidator.IsValidFileFormat(@"C:\Program Files (x86)\IXVEVO\HPX Support\UninstallHPSA.exe"));

            Assert.False(FileNameValidator.IsValidFileFormat(null));
            Assert.False(FileNameValidator.IsValidFileFormat(""));
            // The 8.3 short-name form of an accepted path is refused, as is an embedded NUL
            // character.
            Assert.False(FileNameValidator.IsValidFileFormat(@"C:\PROGRA~2\IXVEVO\HPX Support\UninstallHPSA.exe"));
            Assert.False(FileNameValidator.IsValidFileFormat("a\0b"));
        }
    }
}
