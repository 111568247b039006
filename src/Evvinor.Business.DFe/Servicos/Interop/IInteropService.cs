namespace Evvinor.Business.DFe.Servicos.Interop
{
    /// <summary>
    /// Marca os serviços expostos para interop (COM) com o tipo do XML de envio.
    /// </summary>
    /// <typeparam name="TInteropType">Classe do XML de envio do serviço</typeparam>
    public interface IInteropService<TInteropType>
    {
    }
}
