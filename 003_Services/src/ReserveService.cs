using Repository;
using Services.Dto.Reserve;
using Services.Interfaces;

namespace Services
{
    /// <summary>
    /// Exposes reserve operations over the reserve repository.
    /// </summary>
    public class ReserveService : IReserveService
    {
        private readonly ReserveRepository _repository;

        public ReserveService(ReserveRepository repository)
        {
            _repository = repository;
        }
    }
}
