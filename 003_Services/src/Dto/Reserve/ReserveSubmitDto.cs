/*
 * Declares no members, so an instance carries no data at all.
 */
using Common.Enums;

namespace Services.Dto.Reserve
{
    public class ReserveSubmitDto
    {
    }
}
