// Production ids: static data ProductionList No, field dinosaur ids, icon_<id>.
public enum ProductionList
{
	ROCK_COMMON = 101,				// mining game: kind - 101
	TREE_COMMON = 201,				// woodcutting game: kind - 201
	DINO_MANMAN_SAWOORUSEU = 301,	// hunting game: 10 dinosaurs, kind - 301
	DINO_MAMMOTH,
	DINO_GANGSTER_RAPTOR,
	DINO_GIANT_BEURAKI_FIVE,
	DINO_DINOSAUR_KING_T,
	DINO_306,
	DINO_307,
	DINO_308,
	DINO_309,
	DINO_310,
	CROP_COMMON = 401,
	MUTATION_501 = 501,
	MUTATION_502,
	MUTATION_503,
	MUTATION_504,
	MUTATION_505,
	MUTATION_506,
	MUTATION_507,
}

// ProductionList ItemType
public enum ProductTypes
{
	ROCK = 1,
	TREE,
	DINO,
	CROP,
	MUTATION,
}
