/*
 * Runs BfFtpUtils against a real vsftpd on loopback. VsftpdServer builds a throwaway root, writes
 * a config, starts the server and waits until its port accepts connections. xUnit shares one
 * server among the tests of FtpTests and disposes it after them. The tests cover upload, listing,
 * size, download, delete and folder creation, and check how BuildFtpUrl escapes credentials.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Evvonex.Base.Utils.Tests
{
    /// <summary>
    /// Starts vsftpd from Debian on 127.0.0.1 at a free port, with anonymous users allowed to
    /// write in the folder "pub", and stops it afterwards.
    /// </summary>
    public sealed class VsftpdServer : IDisposable
    {
        private readonly Process m_process;

        public VsftpdServer()
        {
            // FreePort releases the port again, so vsftpd can bind it.
            Port = LocalHttpServer.FreePort();
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // This folder is used only as vsftpd's secure_chroot_dir.
            var empty = Path.Combine(root, "empty");
            var anonRoot = Path.Combine(root, "ftp");
            Directory.CreateDirectory(empty);
            Directory.CreateDirectory(Path.Combine(anonRoot, "pub"));
            // vsftpd refuses a writable anonymous root, so only "pub" is writable.
            Process.Start("chmod", "555 " + anonRoot).WaitForExit();
            Process.Start("chmod", "777 " + Path.Combine(anonRoot, "pub")).WaitForExit();
            var conf = Path.Combine(root, "vsftpd.conf");
            File.WriteAllLines(conf, new[]
            {
                "listen=YES", "listen_address=127.0.0.1", "listen_port=" + Port, "background=NO",
                "anonymous_enable=YES", "local_enable=NO", "write_enable=YES", "anon_upload_enable=YES",
                "anon_mkdir_write_enable=YES", "anon_other_write_enable=YES", "no_anon_password=YES", "anon_umask=022",
                "anon_root=" + anonRoot, "pasv_address=127.0.0.1", "seccomp_sandbox=NO",
                "secure_chroot_dir=" + empty
            });
            m_process = Process.Start(new ProcessStartInfo("/usr/sbin/vsftpd", conf) { UseShellExecute = false });
            // Polls up to 50 times, 100 ms apart (about five seconds), until a TCP connect works.
            // If it never works, the constructor still returns and the tests fail on their first
            // call.
            for (var i = 0; i < 50; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public int Port { get; }

        public void Dispose()
        {
            // Kill is followed by a wait, so the process has ended before the fixture is gone.
            m_process.Kill();
            m_process.WaitForExit();
        }
    }

    public class FtpTests : IClassFixture<VsftpdServer>
    {
        private readonly BfFtpUtils m_ftp;

        public FtpTests(VsftpdServer server)
        {
            // The anonymous user gets an empty password, which no_anon_password=YES accepts.
            m_ftp = new BfFtpUtils("ftp://127.0.0.1:" + server.Port, "anonymous", string.Empty);
        }

        [Fact]
        public void UploadListSizeDownloadDeleteAndMakeFolder()
        {
            var local = Path.GetTempFileName();
            File.WriteAllText(local, "hello ftp");
            m_ftp.Upload("pub/hello.txt", new FileInfo(local));

            Assert.Contains(m_ftp.RemoteFileList("pub"), n => n.EndsWith("hello.txt"));
            Assert.True(m_ftp.RemoteDirExists("pub"));
            // 9 is the byte length of "hello ftp".
            Assert.Equal(9, m_ftp.RemoteFileSize("pub/hello.txt"));

            var copy = Path.GetTempFileName();
            // The target starts longer than the download, so the check shows that DownLoad
            // replaces the file instead of overwriting only its start.
            File.WriteAllText(copy, "an older and longer file");
            m_ftp.DownLoad("pub/hello.txt", new FileInfo(copy));
            Assert.Equal("hello ftp", File.ReadAllText(copy));

            m_ftp.RemoteDelete("pub/hello.txt");
            Assert.DoesNotContain(m_ftp.RemoteFileList("pub"), n => n.EndsWith("hello.txt"));

            m_ftp.RemoteMakeDir("pub/made");
            Assert.Contains(m_ftp.RemoteFileList("pub"), n => n.EndsWith("made"));
            Assert.True(m_ftp.RemoteDirExists("pub/made"));
            // With an empty password, the colon after the user name is still there.
            Assert.Equal("ftp://anonymous:@127.0.0.1:" + m_ftp.FtpUrl.Port + "/pub/a.txt", m_ftp.BuildFtpUrl("pub/a.txt"));
            var address = new Uri(new BfFtpUtils("ftp://127.0.0.1:21", "user", "p@ss/word").BuildFtpUrl("a.txt"));
            Assert.Equal("127.0.0.1", address.Host);
            // The @ and / in the password are percent-escaped, so the host is still parsed as
            // 127.0.0.1.
            Assert.Equal("user:p%40ss%2Fword", address.UserInfo);
        }

        [Fact]
        public void MissingFolderHasAnEmptyList()
        {
            // A missing folder gives an empty list, not an error.
            Assert.Empty(m_ftp.RemoteFileList("nowhere"));
            Assert.False(m_ftp.RemoteDirExists("nowhere"));
        }
    }
}
