// Stand-in for the Kactus application server: serves IKNmCnObrWCF on 127.0.0.1 over net.tcp
// (.NET Message Framing, SecurityMode.Transport over TLS with a self-signed certificate for localhost, binary session encoding), written here because no WCF server package is served.
// Behind each connection (a WCF session) stands one ServicioKactus.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmCnObrBD.ServiceReference;

namespace KactusServer
{
    public class ServidorKactus
    {
        private const string Ns = "http://kactus";
        private readonly TcpListener listener;
        private readonly List<TcpClient> conexiones = new List<TcpClient>();

        public ServidorKactus(int puerto)
        {
            listener = new TcpListener(IPAddress.Loopback, puerto);
            listener.Start();
            new Thread(Aceptar) { IsBackground = true }.Start();
        }

        // Certificado autofirmado para localhost, creado una vez por proceso.
        public static readonly X509Certificate2 Certificado = CrearCertificado();

        private static X509Certificate2 CrearCertificado()
        {
            var solicitud = new CertificateRequest("CN=localhost", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var nombres = new SubjectAlternativeNameBuilder();
            nombres.AddDnsName("localhost");
            solicitud.CertificateExtensions.Add(nombres.Build());
            return solicitud.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        }

        public int Puerto => ((IPEndPoint)listener.LocalEndpoint).Port;

        // Deja de escuchar y cierra desde el servidor las conexiones abiertas.
        public void Detener()
        {
            listener.Stop();
            lock (conexiones)
            {
                conexiones.ForEach(c => c.Close());
            }
        }

        private void Aceptar()
        {
            try
            {
                while (true)
                {
                    var cliente = listener.AcceptTcpClient();
                    lock (conexiones)
                    {
                        conexiones.Add(cliente);
                    }
                    new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        private void Atender(TcpClient cliente)
        {
            try
            {
                cliente.NoDelay = true;
                Stream red = cliente.GetStream();
                // Preámbulo: versión 00 01 00, modo 01 02, via 02 + tamaño + URI, codificación 03 08,
                // pedido de TLS 09 (respuesta 0A y negociación TLS), fin 0C. Sin TLS no se atiende.
                int registro;
                while ((registro = red.ReadByte()) != 0x0C)
                {
                    switch (registro)
                    {
                        case 0x00: Leer(red, 2); break;
                        case 0x01: case 0x03: Leer(red, 1); break;
                        // The via URI is read and thrown away, so any path is served, unlike a WCF
                        // net.tcp host, which answers a via it does not host with an
                        // endpoint-not-found fault.
                        case 0x02: Leer(red, LeerTamano(red)); break;
                        case 0x09:
                            Leer(red, LeerTamano(red));
                            red.WriteByte(0x0A);
                            var tls = new SslStream(red);
                            tls.AuthenticateAsServer(Certificado);
                            red = tls;
                            break;
                        default: return;
                    }
                }
                if (!(red is SslStream))
                {
                    return;
                }
                red.WriteByte(0x0B);
                var codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                var buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
                var servicio = new ServicioKactus();
                while ((registro = red.ReadByte()) == 0x06)
                {
                    // No size limit is kept, so a message of any length is read, unlike
                    // NetTcpBinding, whose default maximum received message size is 65536 bytes.
                    var peticion = codificador.ReadMessage(new ArraySegment<byte>(Leer(red, LeerTamano(red))), buffers);
                    var respuesta = codificador.WriteMessage(Despachar(servicio, peticion), int.MaxValue, buffers);
                    var sobre = new MemoryStream();
                    sobre.WriteByte(0x06);
                    uint tamano = (uint)respuesta.Count;
                    for (; tamano >= 0x80; tamano >>= 7)
                    {
                        sobre.WriteByte((byte)(tamano | 0x80));
                    }
                    sobre.WriteByte((byte)tamano);
                    sobre.Write(respuesta.Array, respuesta.Offset, respuesta.Count);
                    red.Write(sobre.ToArray());
                }
                if (registro == 0x07)
                {
                    red.WriteByte(0x07);
                }
            }
            catch (Exception)
            {
                // Una conexión caída no detiene el servidor.
            }
            finally
            {
                lock (conexiones)
                {
                    conexiones.Remove(cliente);
                }
                cliente.Close();
            }
        }

        private static byte[] Leer(Stream red, int cantidad)
        {
            var bytes = new byte[cantidad];
            red.ReadExactly(bytes);
            return bytes;
        }

        private static int LeerTamano(Stream red)
        {
            int tamano = 0;
            for (int corrimiento = 0; ; corrimiento += 7)
            {
                int b = red.ReadByte();
                if (b < 0)
                {
                    throw new EndOfStreamException();
                }
                tamano |= (b & 0x7F) << corrimiento;
                if (b < 0x80)
                {
                    return tamano;
                }
            }
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, new[] { typeof(object[]) });
        }

        // Lee <NAME> con los parámetros que no son out, llama al servicio y arma <NAMEResponse> o el fault.
        private static Message Despachar(ServicioKactus servicio, Message peticion)
        {
            string accion = peticion.Headers.Action;
            // An action that names no contract method leaves metodo null, and the exception that
            // follows closes the connection, whereas a WCF service replies with an
            // action-not-supported fault.
            var metodo = typeof(IKNmCnObrWCF).GetMethod(accion.Substring(accion.LastIndexOf('/') + 1));
            var parametros = metodo.GetParameters();
            var argumentos = new object[parametros.Length];
            Message respuesta;
            using (var lector = peticion.GetReaderAtBodyContents())
            {
                lector.ReadStartElement(metodo.Name, Ns);
                foreach (var p in parametros.Where(p => !p.IsOut))
                {
                    argumentos[p.Position] = Serializador(p.ParameterType, p.Name).ReadObject(lector);
                }
            }
            // Only a FaultException thrown by the service becomes a fault reply; any other
            // exception ends the connection, where WCF would send the client a fault.
            try
            {
                object resultado = metodo.Invoke(servicio, argumentos);
                respuesta = Message.CreateMessage(peticion.Version, accion + "Response", new Cuerpo(metodo, resultado, argumentos));
            }
            catch (TargetInvocationException ex) when (ex.InnerException is FaultException fault)
            {
                respuesta = Message.CreateMessage(peticion.Version, fault.Code, fault.Message, accion + "Fault");
            }
            respuesta.Headers.RelatesTo = peticion.Headers.MessageId;
            return respuesta;
        }

        private class Cuerpo : BodyWriter
        {
            private readonly MethodInfo metodo;
            private readonly object resultado;
            private readonly object[] argumentos;

            public Cuerpo(MethodInfo metodo, object resultado, object[] argumentos) : base(true)
            {
                this.metodo = metodo;
                this.resultado = resultado;
                this.argumentos = argumentos;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escritor.WriteStartElement(metodo.Name + "Response", Ns);
                if (metodo.ReturnType != typeof(void))
                {
                    Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(escritor, resultado);
                }
                foreach (var p in metodo.GetParameters().Where(p => p.ParameterType.IsByRef))
                {
                    Serializador(p.ParameterType, p.Name).WriteObject(escritor, argumentos[p.Position]);
                }
                escritor.WriteEndElement();
            }
        }
    }
}
